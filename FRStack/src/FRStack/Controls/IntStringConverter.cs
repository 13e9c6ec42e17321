using System;
using System.Windows.Data;
using Flex.Util;
using System.Windows;
using System.Globalization;

namespace FRStack.Controls
{
    [ValueConversion(typeof(string), typeof(int))]
    public sealed class IntStringConverter : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            int v = (int)value;
            // Formats with the thread's current culture, not the culture passed to the converter.
            return v.ToString();
        }//end convert


        public object ConvertBack(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {

            var v = value as string;
            if (v == null)
                return string.Empty;

            if (!int.TryParse(v, out int val))
                return string.Empty;

            return val;
        }//end ConvertBack		

        #endregion
    }//end class
}
