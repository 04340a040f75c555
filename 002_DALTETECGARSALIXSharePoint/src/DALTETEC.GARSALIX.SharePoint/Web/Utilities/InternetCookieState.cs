/*
 * Names the state codes InternetSetCookieEx returns, from 0 for unknown to 5 for rejected, so a
 * returned integer can be cast and compared by name.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities
{
    /// <summary>
    /// Result of <c>InternetSetCookieEx</c> (wininet.h COOKIE_STATE_*).
    /// </summary>
    internal enum InternetCookieState
    {
        COOKIE_STATE_UNKNOWN = 0,
        COOKIE_STATE_ACCEPT = 1,
        COOKIE_STATE_PROMPT = 2,
        COOKIE_STATE_LEASH = 3,
        COOKIE_STATE_DOWNGRADE = 4,
        COOKIE_STATE_REJECT = 5
    }
}
