using Flex.Smoothlake.FlexLib;
using Xunit;

namespace FRStack.Tests
{
    /// <summary>
    /// The one stand-in radio of API.Init(), shared by the tests of this collection (run one at a time).
    /// </summary>
    [CollectionDefinition(Name)]
    public class StandInRadio
    {
        public const string Name = "stand-in radio";

        public static Radio Connected()
        {
            API.Init();
            Radio radio = API.RadioList[0];
            radio.Connect();
            return radio;
        }

        /// <summary>The program's text for a StringTable id (the stand-in table gives the id).</summary>
        public static string Text(int id) =>
            (string)typeof(FullDuplexSettings).Assembly.GetType("StringTable").GetMethod("GetString").Invoke(null, new object[] { id });
    }
}
