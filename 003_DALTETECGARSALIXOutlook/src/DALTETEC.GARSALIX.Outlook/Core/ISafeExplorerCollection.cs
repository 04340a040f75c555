/*
 * Declares a collection of explorer wrappers tied to one application, which can also return the
 * active explorer or find the explorer that matches a given context object.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;

namespace DALTETEC.GARSALIX.Outlook.Core
{
    /// <summary>
    /// Implementers must supply the full ICollection&lt;T&gt; surface, including Add, Remove,
    /// Contains, Count and IsReadOnly.
    /// </summary>
    public interface ISafeExplorerCollection : ICollection<ISafeExplorer>, IEnumerable<ISafeExplorer>, System.Collections.IEnumerable
    {
        ISafeApplication Application { get; }

        ISafeExplorer GetActiveExplorer();

        ISafeExplorer GetExplorerFromContext(object context);
    }
}
