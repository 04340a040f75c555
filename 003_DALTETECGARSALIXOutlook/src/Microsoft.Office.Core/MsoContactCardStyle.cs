/*
 * Selects the form of card passed to ContactCard.Show: 0 is the hover card and 1 the full card, so
 * declaration order differs from numeric order.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [Guid("0739EEEF-D856-414C-9494-F2F791FD1F22")]
    public enum MsoContactCardStyle
    {
        msoContactCardFull = 1,
        msoContactCardHover = 0
    }
}
