namespace FRStack
{
    /// <summary>
    /// Radio firmware versions (Radio.Version packs one byte each from bit 48 down: major, minor,
    /// build, so 0x0002_0304_0000_0000 is 2.3.4) from which a feature can be relied on.
    /// </summary>
    public static class FirmwareRequiredVersion
    {
        /// <summary>
        /// 3.0.0: slices belong to named GUI client stations.
        /// </summary>
        public const ulong RequiredVersion3 = 0x0003_0000_0000_0000ul;
    }
}
