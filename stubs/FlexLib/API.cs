// Stand-in for the radio vendor's client library (a device library), written from the project's
// call sites. Discovery: Init() finds one stand-in radio and one network tuner.
using System.Collections.Generic;

namespace Flex.Smoothlake.FlexLib
{
    public static class API
    {
        public static string ProgramName { get; set; }
        public static bool IsGUI { get; set; }
        public static List<Radio> RadioList { get; } = new List<Radio>();
        public static List<TunerGenius> TunerGeniusList { get; } = new List<TunerGenius>();

        public static void Init()
        {
            lock (RadioList)
                if (RadioList.Count == 0)
                    RadioList.Add(new Radio("Radio", "0001-0000-0000-0001"));
            lock (TunerGeniusList)
                if (TunerGeniusList.Count == 0)
                    TunerGeniusList.Add(new TunerGenius("0001-0000-0000-0002", "Tuner"));
        }
    }
}
