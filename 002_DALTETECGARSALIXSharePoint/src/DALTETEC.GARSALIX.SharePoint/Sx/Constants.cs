/*
 * Declares two static string-to-integer tables, ListTemplates and BaseTypes, without initializers,
 * so both are null until assigned.
 */
using Constants = DALTETEC.GARSALIX.SharePoint.Sx._Constants;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    internal class _Constants
    {
        internal static Dictionary<string, int> ListTemplates;
        internal static Dictionary<string, int> BaseTypes;
    }
}
