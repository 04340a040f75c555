namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// Relationship values of GetWindow.
    /// </summary>
    public enum DwFlag
    {
        GW_HWNDPREV = 3,
    }
}
