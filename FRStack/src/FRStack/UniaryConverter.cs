/*
 * Evaluates a small conditional expression passed as the binding parameter and returns one of its
 * two branches. Convert puts the bound value in place of #VALUE#, strips an optional bool? or
 * double? prefix that picks the result type, and splits the text into a condition and two
 * branches. GetBinaryResult evaluates each side of the condition. It first parses every number
 * into a list, then ParseBinary walks the same string token by token through Next and folds the
 * list. The string and the list are passed by ref, so recursive calls share what has been
 * consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace FRStack
{
    public sealed class UniaryConverter : IValueConverter
    {

        public UniaryConverter()
        {

        }

        /// <summary>
        /// Characters that split operand text into numbers; Next also returns each one as a
        /// one-character token.
        /// </summary>
        static readonly char[] numberBitSeparator = { '+', '-', '*', '/', '%', '(', ')', '@' };
        static readonly List<string> unarySigns = new List<string> { "-", "*" };
        static readonly List<string> binarySigns = new List<string> { "+", "-", "*", "/", "%", "==" };
        /// <summary>
        /// Expects a parameter shaped like [bool?|double?]condition?whenTrue:whenFalse. For
        /// example, bool?#VALUE#&gt;0?true:false with a value of 5 becomes 5&gt;0?true:false, tests
        /// 5 &gt; 0 and returns the boolean true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string expression = parameter as string;
            // The substitution happens before the prefix check, so #VALUE# may also appear inside
            // the branches.
            expression = expression.Replace("#VALUE#", value.ToString());
            // The prefix match ignores case; when bool? matches, double? is not checked.
            bool ifEnumAsBool = expression.StartsWith("bool?",true, null);
            bool ifEnumAsDouble = false;
            if (ifEnumAsBool)
            {                
                expression = expression.Substring(5);
            }
            else
            {
                ifEnumAsDouble = expression.StartsWith("double?",true,  null);

                if (ifEnumAsDouble)
                {
                    expression = expression.Substring(7);
                }
            }
            
            // Once the prefix is removed, exactly one '?' must remain to separate the condition
            // from the branches.
            string[] conditionAndResults = expression.Split('?');

            if (conditionAndResults.Length != 2)
            {
                throw new InvalidCastException();
            }
            // Spaces are removed so that the index of the comparison character equals the length
            // of the left operand.
            conditionAndResults[0] = conditionAndResults[0].Replace(" ", string.Empty);
            // At most one comparison character is allowed; with none, the whole condition is read
            // as a boolean literal.
            string[] tests = conditionAndResults[0].Split('<', '>', '=', '!');

            if (tests.Length < 1 || tests.Length > 2)
            {
                throw new InvalidCastException();
            }

            // The branches are trimmed only after one has been selected.
            string[] results = conditionAndResults[1].Split(':');

            if (results.Length != 2)
            {
                throw new InvalidCastException();
            }

            bool boolValue = false;
            

            
            if (tests.Length == 1)
            {
                // A single part must be a literal such as True or false; anything else makes
                // Convert.ToBoolean throw FormatException.
                boolValue = System.Convert.ToBoolean(tests[0]);
            }
            else
            {                
                double value1 = GetBinaryResult(tests[0]);
                double value2 = GetBinaryResult(tests[1]);
                // The comparison character is the one right after the left operand in the
                // space-free condition, e.g. "3+2<10" gives left "3+2" of length 3, so
                // conditionAndResults[0][3] is '<'.
                char comparison = conditionAndResults[0][tests[0].Length];
                switch (comparison)
                {
                    case '<':
                        boolValue = value1 < value2;
                        break;
                    case '>':
                        boolValue = value1 > value2;
                        break;
                    case '=':
                        boolValue = value1 == value2;
                        break;
                    case '!':
                        boolValue = value1 != value2;
                        break;
                }
                
            }

            string argument = boolValue ? results[0].Trim() : results[1].Trim();
            object result;
            if (ifEnumAsBool)
            {                
                result = System.Convert.ToBoolean(argument);
            }
            else if(ifEnumAsDouble)
            {
                

                // Invariant culture means the branch must use '.' as its decimal separator,
                // whatever the UI culture.
                result = System.Convert.ToDouble(argument, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else
            {
                // Without a prefix, the trimmed branch text is returned as a string.
                result = argument;
            }

            return result;
        }
        /// <summary>
        /// Parses each number into bnumbers, then lets ParseBinary fold the list. For example, 3+2
        /// gives [3,2], which ParseBinary reduces to [5], so 5 is returned.
        /// </summary>
        private double GetBinaryResult(string binaryNumbers)
        {
            List<double> bnumbers = new List<double>();
            foreach (string bnumber in binaryNumbers.Split(numberBitSeparator))
            {
                // Empty pieces come from adjacent separators or from separators at either end, and
                // are skipped.
                if (bnumber != string.Empty)
                {
                    // Parsed with the current culture; any non-numeric piece aborts with
                    // InvalidCastException.
                    if (double.TryParse(bnumber, out double b))
                    {
                        bnumbers.Add(b);
                    }
                    else
                    {
                        throw new InvalidCastException();
                    }
                        
                }
            }

            ParseBinary(ref binaryNumbers, ref bnumbers, 0);

            return bnumbers[0];
        }
        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Consumes binaryData from the front, one token at a time. row is the index in bnumbers
        /// that holds the running result, and row + 1 holds the next operand.
        /// </summary>
        private void ParseBinary(ref string binaryData, ref List<double> bnumbers, int row)
        {
            string token = Next(binaryData);

            while (token != string.Empty)
            {
                // Each token is removed before it is acted on, so recursive calls see only the
                // remaining text.
                binaryData = binaryData.Remove(0, token.Length);

                if (unarySigns.Contains(token))
                {
                    switch (token)
                    {
                        case "-":
                            ParseBinary(ref binaryData, ref bnumbers, row);
                            break;
                        case "*":
                            return;
                    }

                }

                if (binarySigns.Contains(token))
                {
                    string nextToken = Next(binaryData);

                    if (nextToken == "-")
                    {
                        ParseBinary(ref binaryData, ref bnumbers, row + 1);
                    }

                    // The operand after the operator must equal bnumbers[row + 1], which keeps the
                    // string walk in step with the pre-parsed list; a mismatch or too few numbers
                    // throws FormatException.
                    if (bnumbers.Count > row + 1 && (nextToken == "-" || double.Parse(nextToken) == bnumbers[row + 1]))
                    {
                        switch (token)
                        {
                            case "+":
                                bnumbers[row] = bnumbers[row] + bnumbers[row + 1];
                                break;
                            case "-":
                                bnumbers[row] = bnumbers[row] - bnumbers[row + 1];
                                break;
                            case "*":
                                bnumbers[row] *= bnumbers[row + 1];
                                break;
                            case "/":
                                bnumbers[row] /= bnumbers[row + 1];
                                break;
                            case "%":
                                bnumbers[row] %= bnumbers[row + 1];
                                break;
                        }

                        // Dropping the consumed operand moves the next number into row + 1. For
                        // example, [3,2] with + becomes [5,2] and then [5].
                        bnumbers.RemoveAt(row + 1);
                    }
                    else
                    {
                        throw new FormatException("Invalid binary sequence");
                    }

                    
                    
                }

                // Number tokens, and separators with no action such as parentheses or @, are
                // simply consumed.
                token = Next(binaryData);
            }
        }

        /// <summary>
        /// Returns the leading run of non-separator characters, or the first character alone when
        /// it is a separator, or empty for empty input. For example, 12+3 gives 12 and +3 gives +.
        /// </summary>
        private string Next(string binaryData)
        {
            string token;
            if (binaryData == string.Empty)
            {
                token = string.Empty;
            }
            else
            {
                token = string.Empty;

                foreach (var t in binaryData)
                {
                    if (numberBitSeparator.Contains(t))
                    {
                        return token == string.Empty ? t.ToString() : token;
                    }

                    token += t.ToString();
                }

                return token;
            }

            return token;
        }
    }
}
