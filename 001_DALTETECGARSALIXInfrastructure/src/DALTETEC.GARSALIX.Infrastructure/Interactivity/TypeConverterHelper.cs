/*
 * Runs a TypeConverter with the invariant culture and returns the original value unchanged when
 * there is no converter, the value is null, or the converter cannot read the value's type. A
 * FormatException anywhere in the exception's inner chain is swallowed, and the unconverted value
 * is returned; any other exception is rethrown.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DALTETEC.GARSALIX.Infrastructure.Interactivity
{
    internal static class TypeConverterHelper
    {
        internal static object DoConversionFrom(TypeConverter converter, object value)
        {
            object obj = value;
            try
            {
                if ((converter != null) && ((value != null) && converter.CanConvertFrom(value.GetType())))
                {
                    // A null context and the invariant culture mean the result does not depend on
                    // the current thread's culture settings.
                    obj = converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                }
            }
            catch (Exception exception)
            {
                if (!ShouldEatException(exception))
                {
                    throw;
                }
            }
            return obj;
        }

        /// <summary>
        /// Walks the InnerException chain recursively, so a FormatException wrapped in, for
        /// example, a TargetInvocationException is still swallowed.
        /// </summary>
        private static bool ShouldEatException(Exception e)
        {
            bool flag = false;
            if (e.InnerException != null)
            {
                flag |= ShouldEatException(e.InnerException);
            }
            return (flag | (e is FormatException));
        }

        internal static TypeConverter GetTypeConverter(Type type)
        {
            return TypeDescriptor.GetConverter(type);
        }
    }
}
