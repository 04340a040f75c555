namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Mshtmhst
{
    /// <summary>
    /// DOCHOSTUIDBLCLK (mshtmhst.h): what MSHTML does on a double click.
    /// </summary>
    public enum DOCHOSTUIDBLCLK
    {
        DEFAULT = 0,
    }
}
