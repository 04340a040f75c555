/*
 * Defines two Outlook enums: the editor kind of an item body, numbered 1 to 4, and item importance
 * from low 0 to high 2, which the JournalItem and DocumentItem wrappers return as integers.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    public enum OlEditorType
    {
        olEditorText = 1, // 0x00000001
        olEditorHTML = 2, // 0x00000002
        olEditorRTF = 3, // 0x00000003
        olEditorWord = 4, // 0x00000004
    }

    public enum OlImportance
    {
        olImportanceLow = 0, // 0x00000000
        olImportanceNormal = 1, // 0x00000001
        olImportanceHigh = 2, // 0x00000002
    }
}
