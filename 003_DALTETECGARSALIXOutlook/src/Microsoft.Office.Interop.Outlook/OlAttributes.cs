namespace Microsoft.Office.Interop.Outlook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlEditorType")]
    public enum OlEditorType
    {
        olEditorText = 1, // 0x00000001
        olEditorHTML = 2, // 0x00000002
        olEditorRTF = 3, // 0x00000003
        olEditorWord = 4, // 0x00000004
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
    public enum OlImportance
    {
        olImportanceLow = 0, // 0x00000000
        olImportanceNormal = 1, // 0x00000001
        olImportanceHigh = 2, // 0x00000002
    }
}
