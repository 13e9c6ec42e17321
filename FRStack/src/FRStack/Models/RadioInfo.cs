/*
 * Wraps one FlexLib Radio and exposes a fixed set of its identity, connection, transmit, slice,
 * power and profile values under upper-case names, with value types made nullable.
 */
using Flex.Smoothlake.FlexLib;
using System.Linq;

namespace FRStack.Models
{
    public class RadioInfo
    {
        private Radio fradio;

        public RadioInfo(Radio radio)
        {
            fradio = radio;
        }

        /// <summary>
        /// Each value reads from the radio on every access, and yields null when no radio was given.
        /// </summary>
        public string NICKNAME => fradio?.Nickname;
        public string SERIAL => fradio?.Serial;
        public string CALLSIGN => fradio?.Callsign;
        public string IP => fradio?.IP?.ToString();
        public bool? CONNECTED => fradio?.Connected;
        public bool? MOX => fradio?.Mox;
        /// <summary>
        /// The slice letter has a second null check, so a radio without an active or transmit slice
        /// also yields null.
        /// </summary>
        public string ACTIVESLICE => fradio?.ActiveSlice?.Letter;
        public string TRANSMITSLICE => fradio?.TransmitSlice?.Letter;
        public int? SLICESREMAINING => fradio?.SlicesRemaining;
        public int? PANADAPTERSREMAINING => fradio?.PanadaptersRemaining;
        /// <summary>
        /// Builds a new array of the GUI clients' station names on each read.
        /// </summary>
        public string[] CLIENTS => fradio?.GuiClients.Select(client => client.Station).ToArray();
        public int? RFPOWER => fradio?.RFPower;
        public int? TUNEPOWER => fradio?.TunePower;
        public string MICINPUT => fradio?.MicInput;
        public string GLOBALPROFILE => fradio?.ProfileGlobalSelection;
        public string TXPROFILE => fradio?.ProfileTXSelection;
        public string MICPROFILE => fradio?.ProfileMICSelection;
    }
}
