/*
 * Exposes lists from a FlexLib Radio as string arrays. Each property reads its list again on every
 * access.
 */
using Flex.Smoothlake.FlexLib;
using System.Linq;
using System.Text;

namespace FRStack.Models
{
    public class RadioEnumInfo
    {
        private Radio fradio;

        public RadioEnumInfo(Radio radio)
        {
            fradio = radio;
        }

        /// <summary>
        /// If the wrapped radio is null, each radio-backed property returns null instead of
        /// throwing.
        /// </summary>
        public string[] RXANTLIST => fradio?.RXAntList;
        /// <summary>
        /// Does not use the radio; builds a new four-entry array from StringTable on each call.
        /// </summary>
        public string[] TXANTLIST => new string[] { StringTable.GetString(-648327480), StringTable.GetString(-648327427), StringTable.GetString(-648327449), StringTable.GetString(-648327524) };
        public string[] MICINPUTLIST => fradio?.MicInputList.ToArray();
        public string[] MICPROFILELIST => fradio?.ProfileMICList.ToArray();
        public string[] GLOBALPROFILELIST => fradio?.ProfileGlobalList.ToArray();
        public string[] TXPROFILELIST => fradio?.ProfileTXList.ToArray();
    }
}
