namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// How the container creates the instances of a registered type.
    /// </summary>
    public enum CreationPolicy
    {
        /// <summary> A new instance on every resolve. </summary>
        NonShared,

        /// <summary> One instance, shared by every caller. </summary>
        Shared,

        /// <summary> One instance for the whole application. </summary>
        Singleton
    }
}
