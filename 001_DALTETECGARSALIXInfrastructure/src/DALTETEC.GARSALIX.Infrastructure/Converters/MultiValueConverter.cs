using System;
using System.Globalization;
using System.Windows.Data;

namespace DALTETEC.GARSALIX.Infrastructure.Converters
{
    /// <summary>
    /// Base class of the typed two-value converters for multi-bindings. A value that is not of the expected type
    /// (e.g. a binding not resolved yet) is passed as the type's default.
    /// </summary>
    /// <typeparam name="T1">The type of the first value.</typeparam>
    /// <typeparam name="T2">The type of the second value.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    public abstract class MultiValueConverter<T1, T2, TResult> : IMultiValueConverter
    {
        /// <summary>
        /// Converts the two values.
        /// </summary>
        protected abstract TResult Convert(T1 value1, T2 value2, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts the bound values.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            T1 value1 = values != null && values.Length > 0 && values[0] is T1 ? (T1)values[0] : default(T1);
            T2 value2 = values != null && values.Length > 1 && values[1] is T2 ? (T2)values[1] : default(T2);

            return Convert(value1, value2, parameter, culture);
        }

        /// <summary>
        /// Not supported: the converters work one way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
