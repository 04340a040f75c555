using System;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// Marks the constructor the container uses when a type has several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class PreferredConstructorAttribute : Attribute
    {
    }
}
