/*
 * Carries code-analysis suppression attributes on an empty internal class, with compiler warning
 * 1591 disabled.
 */
namespace DALTETEC.GARSALIX.Core
{
    using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

    [SuppressMessage("Microsoft.Design", "CA1014"), SuppressMessage("Microsoft.Design", "CA1006")]
    internal class GlobalSuppressions
    {
    }
}
