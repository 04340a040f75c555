namespace Microsoft.Office.Core
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPositionRestrict")]
    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1,
        msoCTPDockPositionRestrictNoHorizontal = 2,
        msoCTPDockPositionRestrictNoVertical = 3
    }
}
