namespace Lorlerix.API
{
    /// <summary>
    /// Correction service behind a fix. Code that stores or compares the numeric value depends on
    /// member order.
    /// </summary>
    public enum PositionService
    {

        Unknown,
        Extra,
        Ultra,
        StandardPlus,
        Standard,
        External,
        Glonass,
        PVT2D,
        PVT3D,
        Apex,
        MF,
        HF,
        UHF,
        Standalone,
        Uncorrected,
        Apex2,
        Ultra2,
        Apex5,
        thirdParty,
        VerifyDP,
        Reserved1,
        Reserved2,
        FreeToAir,
        None

    }

}
