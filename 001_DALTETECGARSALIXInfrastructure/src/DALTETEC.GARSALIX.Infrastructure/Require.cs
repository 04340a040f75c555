using System;

namespace DALTETEC.GARSALIX.Infrastructure
{
    /// <summary>
    /// Guard checks for method arguments.
    /// </summary>
    public static class Require
    {
        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> when the argument is null.
        /// </summary>
        /// <param name="argument">The argument value.</param>
        /// <param name="argumentName">The name of the argument.</param>
        public static void Argument(object argument, string argumentName)
        {
            // Only null is rejected; empty strings and default values pass through.
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
