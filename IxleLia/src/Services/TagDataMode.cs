namespace IxleLia.Services
{
    /// <summary>
    /// None means nothing is selected. The other members combine key, tempo and energy.
    /// </summary>
    public enum TagDataMode
    {
        None,
        Key,
        Energy,
        EnergyVerbose,
        KeyAndTempo,
        KeyAndEnergy,
        KeyAndEnergyVerbose
    }
}
