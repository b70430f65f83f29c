/*
 * Compares the first two bound values numerically and returns the boolean result. The converter
 * parameter picks the comparison operator, and the conversion works in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GTDesigner.Lib.WPF.Converters
{
    public class NumericEquationMultiConverter : BaseConverter, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values gives DependencyProperty.UnsetValue instead of a boolean.
            if (values == null || values.Length < 2)
                return DependencyProperty.UnsetValue;

            // The parameter is compared as trimmed text, and no parameter means equality. Each
            // value is turned to text and read with double.Parse under the current thread culture,
            // not the culture argument, so a null value or non-numeric text throws.
            switch (parameter?.ToString()?.Trim())
            {
                case null:
                case "==":
                    return double.Parse(values[0].ToString()) == double.Parse(values[1].ToString());
                case ">":
                    return double.Parse(values[0].ToString()) > double.Parse(values[1].ToString());
                case "<":
                    return double.Parse(values[0].ToString()) < double.Parse(values[1].ToString());
                case ">=":
                    return double.Parse(values[0].ToString()) >= double.Parse(values[1].ToString());
                case "<=":
                    return double.Parse(values[0].ToString()) <= double.Parse(values[1].ToString());
                case "!=":
                    return double.Parse(values[0].ToString()) != double.Parse(values[1].ToString());
                // An unrecognised operator gives true rather than an error.
                default:
                    return true;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
