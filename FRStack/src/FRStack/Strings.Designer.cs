namespace FRStack
{
    /// <summary>
    /// Texts of Strings.resx (the program launcher and the profile name prompts).
    /// </summary>
    internal static class Strings
    {
        static readonly global::System.Resources.ResourceManager resourceMan =
            new global::System.Resources.ResourceManager("FRStack.Strings", typeof(Strings).Assembly);

        internal static string NoProgLaunch => resourceMan.GetString("NoProgLaunch");
        internal static string LaunchProgFail => resourceMan.GetString("LaunchProgFail");
        internal static string EnterName => resourceMan.GetString("EnterName");
        internal static string Profile => resourceMan.GetString("Profile");
    }
}
