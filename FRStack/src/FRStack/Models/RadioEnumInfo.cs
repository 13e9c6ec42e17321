using Flex.Smoothlake.FlexLib;
using System.Linq;
using System.Text;

namespace FRStack.Models
{
    public class RadioEnumInfo
    {
        private Radio fradio;

        public RadioEnumInfo(Radio rr)
        {
            fradio = rr;
        }

        /// <summary>
        /// Each list reads from the radio on every access, and yields null when no radio was given.
        /// </summary>
        public string[] RXANTLIST => fradio?.RXAntList;
        /// <summary>
        /// Fixed choices that do not depend on the radio; a new array is built on each read.
        /// </summary>
        public string[] TXANTLIST => new string[] { global::StringTable.GetString(-648327480), global::StringTable.GetString(-648327427), global::StringTable.GetString(-648327449), global::StringTable.GetString(-648327524) };
        public string[] MICINPUTLIST => fradio?.MicInputList.ToArray();
        public string[] MICPROFILELIST => fradio?.ProfileMICList.ToArray();
        public string[] GLOBALPROFILELIST => fradio?.ProfileGlobalList.ToArray();
        public string[] TXPROFILELIST => fradio?.ProfileTXList.ToArray();
    }
}
