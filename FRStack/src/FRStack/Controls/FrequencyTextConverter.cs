using System;
using System.Linq;
using System.Windows.Data;
using Flex.Util;
using System.Windows;
using System.Globalization;

namespace FRStack.Controls
{
    [ValueConversion(typeof(string), typeof(double))]
    public sealed class FrequencyTextConverter : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            string v;
            string ds;
            // Zero, negative or null values show as an empty field rather than a number.
            if ((value == null) || ((double)value <= 0))
            {
                return string.Empty;
            }

            else
            {
                var decimalSeparator = culture.NumberFormat.NumberDecimalSeparator[0];
                ds = culture.NumberFormat.NumberDecimalSeparator;
                v = ((double)value).ToString("0", culture).Replace(ds, string.Empty);
            }
            // Walks from the right, inserting the separator before each group of three digits; for
            // 14074000 in a dot culture this gives "14.074.000".
            int i = v.Length - 3;
            while (i > 0)
            {
                v = v.Insert(i, ds);
                i -= 3;
            }
            return v;
        }//end convert


        public object ConvertBack(
            Object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            string v = (string)value;

            // Convert groups the digits with the culture's separator, so a comma is read as a dot
            // whatever the culture.
            v = v.Replace(',', '.');

            char decimalSeparator = '.';
            string s = ".";
            if (!v.Contains(decimalSeparator))
            {
                // Value likely contains no decimal
                if (!double.TryParse(v, out double frequency))
                {
                    return 0;
                }
                else
                {
                    // Plain numbers of up to three digits, such as "14", are kept as they are,
                    // while "14074" becomes 14.074.
                    if (v.Length < 4)
                    {
                        return frequency; // We have less than GHz so assume MHz
                    }
                    else
                    {
                        return frequency * 0.001; // We have KHz so we  have to convert to MHz
                    }
                }
            }
            else // Must contain at least one decimal
            {
                int separatorCount = 0;
                for (int i = 0; i < v.Length; i++)
                {
                    if (v[i] == decimalSeparator)
                    {
                        separatorCount++;
                    }
                };
                // A single dot marks an ordinary decimal value; if it cannot be parsed an
                // exception is thrown rather than a value returned.
                if (separatorCount <= 1)
                {
                    if (StringHelper.TryParseDouble(v, out double frequency))
                    {
                        return frequency;
                    }
                    else
                    {
                        throw new Exception("Error in " + v + ". Valid format is [0 - 99999].999999");
                    }
                }
                else // this should just be a fractional frequency
                {
                    int index = v.LastIndexOf(decimalSeparator);
                    int digits = v.Length - index - 1;
                    // Pads the last group to three digits, so "14.074.5" becomes "14.074.500" and
                    // keeps its place value; a last group of three or more digits is left
                    // unchanged.
                    for (int j = 0; j < 3 - digits; j++)
                    {
                        v = v.Insert(v.Length, "0");
                    }

                    v = v.Replace(s, string.Empty);

                    if (StringHelper.TryParseDouble(v, out double result))
                    {
                        // With the dots removed, "14074000" is scaled to 14.074.
                        return result*0.000001;
                    }
                    else
                    {
                        throw new Exception("Error in " + v + ". Valid format is [0 - 99999].999999");
                    }


                }
            }


        }//end ConvertBack		

        #endregion
    }//end class
}
