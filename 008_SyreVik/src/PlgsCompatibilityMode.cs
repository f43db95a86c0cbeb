namespace SyreVik
{
    /// <summary>
    /// Whether Apex3D runs in its PLGS-compatible form; Enabled is another name for On.
    /// </summary>
    public enum PlgsCompatibilityMode
    {
        Off,
        On,
        Enabled = On
    }
}
