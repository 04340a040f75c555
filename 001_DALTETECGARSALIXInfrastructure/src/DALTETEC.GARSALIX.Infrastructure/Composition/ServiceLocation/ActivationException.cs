using System;

namespace DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocation
{
    /// <summary>
    /// Thrown when the container cannot resolve a type.
    /// </summary>
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException(string message)
            : base(message)
        {
        }
    }
}
