namespace DALTETEC.GARSALIX.Infrastructure.Natives
{
    /// <summary>
    /// Hit-test codes of WM_NCHITTEST and the non-client mouse messages.
    /// </summary>
    public enum HT
    {
        CAPTION = 2,
    }
}
