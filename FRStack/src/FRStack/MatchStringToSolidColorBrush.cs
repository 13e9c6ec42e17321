/*
 * Colors a WPF multi-binding by whether two bound strings match. Convert first reads up to two
 * color names from the comma-separated converter parameter: the first is the match color (default
 * LightBlue) and the second the no-match color (default White). It then returns a new
 * SolidColorBrush of the match color when the two values are equal ignoring case, and of the
 * no-match color otherwise. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace FRStack
{
	public sealed class MatchStringToSolidColorBrush : IMultiValueConverter
	{
		object IMultiValueConverter.Convert(
			object[]        strings,
			Type            targetType,
			object          parameter,
			System.Globalization.CultureInfo culture)
		{
			// Get colors from parameter.

			var color1      = Colors.LightBlue;
			var color2      = Colors.White;

			var  parameterString = parameter as string;

			if( parameterString != null )
			{
				// Split on a non-null string gives at least one entry, so the Length > 0 check
				// below always passes here. Entries are not trimmed, and the switch compares them
				// ordinally and case-sensitively.
				var  options = parameterString.Split(',');
				var  colors  = new Color[options.Length];

				for( var i=0; i<options.Length; i++ )
				{
					var  s = options[i];

					switch( s )
					{
					case (WpfColors.Black            ):  colors[i] = Colors.Black;             break;
					case (WpfColors.Blue             ):  colors[i] = Colors.Blue;              break;
					case (WpfColors.Brown            ):  colors[i] = Colors.Brown;             break;
					case (WpfColors.Cyan             ):  colors[i] = Colors.Cyan;              break;
					case (WpfColors.DarkGray         ):  colors[i] = Colors.DarkGray;          break;
					case (WpfColors.Firebrick        ):  colors[i] = Colors.Firebrick;         break;
					case (WpfColors.Gray             ):  colors[i] = Colors.Gray;              break;
					case (WpfColors.Green            ):  colors[i] = Colors.Green;             break;
					case (WpfColors.LightBlue        ):  colors[i] = Colors.LightBlue;         break;
					case (WpfColors.LightGray        ):  colors[i] = Colors.LightGray;          break;
					case (WpfColors.LightGreen       ):  colors[i] = Colors.LightGreen;         break;
					case (WpfColors.Orange           ):  colors[i] = Colors.Orange;             break;
					case (WpfColors.Red              ):  colors[i] = Colors.Red;                break;
					case (WpfColors.Transparent      ):  colors[i] = Colors.Transparent;        break;
					case (WpfColors.Violet           ):  colors[i] = Colors.Violet;             break;
					case (WpfColors.White            ):  colors[i] = Colors.White;              break;
					case (WpfColors.Yellow           ):  colors[i] = Colors.Yellow;             break;
					// An unknown name repeats the entry before it, or the match default for the
					// first entry. For example, "Red,Foo" gives Red for both entries.
					default                           :  colors[i] = i > 0 ? colors[i - 1] : color1;  break;
					}
				}

				if( colors.Length > 0 )
				{
					color1 = colors[0];
				}

				// With a single name such as "Green", only the match color changes and the
				// no-match color stays White. Names after the second are parsed but unused.
				if( colors.Length > 1 )
				{
					color2 = colors[1];
				}
			}

			// If we do not have correct data, use the second color.
			if( strings.Length != 2
				|| string.IsNullOrEmpty( strings[0] as string )
				|| string.IsNullOrEmpty( strings[1] as string ) )
			{
				// Anything other than exactly two non-empty strings, including values that are not
				// strings, counts as no match.
				return new SolidColorBrush( color2 );
			}

			// Do the match.

			SolidColorBrush  result;

			// Compare with ignoreCase true uses the current culture, so "abc" and "ABC" select the
			// match color.
			if( string.Compare( strings[0] as string, strings[1] as string, true ) == 0 )
			{
				result = new SolidColorBrush( color1 );
			}
			else
			{
				result = new SolidColorBrush( color2 );
			}

			return result;
		}
		object[] IMultiValueConverter.ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}
}
