namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef
{
    /// <summary>
    /// The HRESULT success codes returned by COM interface implementations.
    /// </summary>
    public static class HRESULT
    {
        /// <summary>
        /// The operation succeeded.
        /// </summary>
        public const int S_OK = 0x00000000;

        /// <summary>
        /// The operation succeeded with a false result (e.g. "not handled").
        /// </summary>
        public const int S_FALSE = 0x00000001;
    }
}
