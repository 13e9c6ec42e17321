/*
 * Formats a positive double as a kilohertz label for WPF bindings; zero, negatives, non-double
 * values or a non-string target give an empty string, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FRStack
{
    internal sealed class FreqToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           if (targetType == typeof(String) && value is double) 
           {
                double retval = (double)value;
            
                if(retval > 0)
                    return String.Format("{0:###.###} kHz", retval);
           }
           return String.Empty; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
