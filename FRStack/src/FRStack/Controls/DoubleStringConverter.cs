/*
 * Formats a bound double as text in the binding's culture and parses edited text back to a double,
 * handing back an empty string when the text is missing or unreadable.
 */
using System;
using System.Windows.Data;
using Flex.Util;
using System.Windows;
using System.Globalization;

namespace FRStack.Controls
{
    [ValueConversion(typeof(string), typeof(double))]
    public sealed class DoubleStringConverter : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            double v = (double)value;
            return v.ToString(culture);
        }//end convert


        public object ConvertBack(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            var v = value as string;
            if (v == null)
            {
                return string.Empty;
            }

            // When the current culture uses a dot as decimal separator, a typed comma is taken as
            // that dot, so "7,5" is read as "7.5" before parsing.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                v = v.Replace(',', '.');
            }

            if (!StringHelper.TryParseDouble(v, out double val))
                return string.Empty;

            return val;
        }//end ConvertBack		

        #endregion
    }//end class
}
