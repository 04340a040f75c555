namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.DocObj
{
    /// <summary>
    /// OLECMDERR (docobj.h): the HRESULTs of IOleCommandTarget.
    /// </summary>
    public enum OLECMDERR
    {
        /// <summary>
        /// The command group is not known to the target.
        /// </summary>
        E_UNKNOWNGROUP = unchecked((int)0x80040104),
    }
}
