namespace DALTETEC.GARSALIX.Infrastructure.Native
{
    /// <summary>
    /// The activation state carried in the low word of WM_ACTIVATE's wParam.
    /// </summary>
    public enum WindowActivateState
    {
        WA_INACTIVE = 0,
        WA_ACTIVE = 1,
        WA_CLICKACTIVE = 2,
    }
}
