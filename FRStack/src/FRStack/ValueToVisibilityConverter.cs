/*
 * Maps a bound double, int or bool to Visible or Collapsed; a parameter equal to 0 inverts the
 * test. Values of any other type, and null, give Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FRStack
{
    public sealed class ValueToVisibilityConverter : IValueConverter
    {
        public ValueToVisibilityConverter()
        {
           
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool negation = false;
            if (parameter != null)
            {
                // Any parameter that converts to 0, such as the string 0, selects negation; other
                // numbers keep the normal test, and a non-numeric string throws.
                if (System.Convert.ToInt32(parameter) == 0)
                {
                    negation = true;
                }
            }
            if (value is double)
            {
                double test = (double)value;

                // In the normal case a positive number is visible; when negated, only exactly zero
                // is. A negative number such as -1 is therefore Collapsed either way.
                if ((!negation && test > 0) || (negation && test == 0))
                {
                    return System.Windows.Visibility.Visible;
                }
            }

            if (value is int)
            {
                int test = (int)value;

                if ((!negation && test > 0) || (negation && test == 0))
                {
                    return System.Windows.Visibility.Visible;
                }
            }

            if (value is bool)
            {
                bool test = (bool)value;

                // Negation simply flips the bool, so false becomes visible.
                if (negation)
                {
                    test = test ? false : true;
                }                

                if (test)
                {
                    return System.Windows.Visibility.Visible;
                }
            }
            
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
