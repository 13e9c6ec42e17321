/*
 * Evaluates an arithmetic formula passed as the converter parameter, with the bound value put in
 * place of each upper-case B. It returns a double, or a bool, negated bool, int or non-negative
 * double when the formula has a prefix. Convert parses every number into an operand list in
 * formula order. DoOperate then reads the formula token by token through GetNextOperator and folds
 * the operands in place until operands[0] holds the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace FRStack
{
	public sealed class MathConverter : IValueConverter
	{
		/// <summary>
		/// These characters split the numbers apart and end each token in GetNextOperator. '.' is
		/// not among them, so decimals stay whole.
		/// </summary>
		private static readonly char[] operators = new char[] { 
																'+',
																'-',
																'*',
																'/',
																'%',
																'(',
																')'
															};

		private static readonly List< string > binaryPriority1 = new List<string>() { 
																							OPERATOR_PARENTHESES_LEFT,
																							OPERATOR_PARENTHESES_RIGHT
																						};	

		/// <summary>
		/// All five arithmetic operators share this one level, so they apply strictly in the order
		/// they appear. With B=1, "B+2*3" gives (1+2)*3 = 9.
		/// </summary>
		private static readonly List<string> binaryPriority2 = new List<string>() { 
																					OPERATOR_MODULO,
																					OPERATOR_DIVIDE,
																					OPERATOR_MULTIPLY,
																					OPERATOR_SUBSTRACT,
																					OPERATOR_ADD
																				};
		private const string OPERATOR_MODULO = "%";
		private const string OPERATOR_DIVIDE = "/";
		private const string OPERATOR_MULTIPLY = "*";
		private const string OPERATOR_SUBSTRACT = "-";
		private const string OPERATOR_ADD = "+";
		private const string OPERATOR_PARENTHESES_LEFT = "(";
		private const string OPERATOR_PARENTHESES_RIGHT = ")";


		#region IConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool  AsBool   = false;
			bool  AsNotBool = false;
			bool  AsInt    = false;
			bool  AsPos    = false;

			var stringFormula = parameter as string;
			// parameter and value must both be non-null, or these calls throw
			// NullReferenceException.
			stringFormula = stringFormula.Replace( " ", string.Empty );

			var  stringValue = value.ToString();
			if( stringValue.StartsWith( OPERATOR_SUBSTRACT ) )
			{
				//A '-' sign can be used as either an operator or a unary minus sign. It causes issues when 
				//it's the first char in value to be replaced.
				//Written as (0-value), so the minus is a binary operator with its own operand.
				stringValue = OPERATOR_PARENTHESES_LEFT + "0" + stringValue + OPERATOR_PARENTHESES_RIGHT;
			}

			// Prefixes match ignoring case and only one is honoured. "!BOOL:" needs its own branch
			// because it does not start with "BOOL:".
			if( stringFormula.StartsWith( "BOOL:", true, null ) )
			{
				AsBool = true;
				stringFormula = stringFormula.Substring( 5 );
			}
			else if( stringFormula.StartsWith( "!BOOL:", true, null ) )
			{
				AsNotBool = true;
				stringFormula = stringFormula.Substring( 6 );
			}
			else if( stringFormula.StartsWith( "INT:", true, null ) )
			{
				AsInt = true;
				stringFormula = stringFormula.Substring( 4 );
			}
			else if( stringFormula.StartsWith( "POS:", true, null ) )
			{
				AsPos = true;
				stringFormula = stringFormula.Substring( 4 );
			}
			// Replace is case-sensitive, so only upper-case B is substituted; this runs after the
			// prefix checks above, which ignore case, so the B of "BOOL:" is not replaced.
			stringFormula = stringFormula.Replace( "B", stringValue );

			var  operands = new List<double>();
			// Numbers are parsed with the current culture. Any other text between operators, such
			// as a non-numeric bound value, throws InvalidCastException.
			foreach( var strValue in stringFormula.Split( operators ) )
			{
				if( strValue != string.Empty )
				{
					double  temp;

					if( double.TryParse( strValue, out temp ) )
					{
						operands.Add( temp );
					}
					else
					{
						throw new InvalidCastException();
					}
				}
			}

			// An empty formula leaves operands empty, so indexing it below throws.
			DoOperate( ref stringFormula, ref operands, 0 );

			object  retValue;

			if( AsBool == true )
			{
				retValue = System.Convert.ToBoolean( operands[0] );
			}
			else if( AsNotBool == true )
			{
				retValue = !System.Convert.ToBoolean( operands[0] );
			}
			else if( AsInt == true )
			{
				// Convert.ToInt32 rounds halves to even, so 2.5 gives 2, and out-of-range values
				// throw OverflowException.
				retValue = System.Convert.ToInt32( operands[0] );
			}
			else if( AsPos == true )
			{
				retValue = operands[0] < 0 ? 0.0 : operands[0];
			}
			else
			{
				retValue = operands[0];
			}

			return retValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion IConverter Members

		/// <summary>
		/// Consumes tokens from the front of stringFormula. nOpIndex is the slot holding the
		/// running value for this nesting level. A number token is dropped, since it was parsed
		/// earlier. An operator combines slot nOpIndex with slot nOpIndex+1. "(" recurses so the
		/// bracketed part collapses into one slot, and ")" returns.
		/// </summary>
		private void DoOperate(ref string stringFormula, ref List<double> lstOperand, int nOpIndex)
		{
			//Get next operator
			string op = GetNextOperator(stringFormula);
			while (op != string.Empty)
			{
				//Remove the operator from the formula
				stringFormula = stringFormula.Remove(0, op.Length);

				//Deal with the priorty 1 binary operator
				if (binaryPriority1.Contains(op))
				{
					switch (op)
					{
						case OPERATOR_PARENTHESES_LEFT:
							{
								DoOperate(ref stringFormula, ref lstOperand, nOpIndex);
								break;
							}
						case OPERATOR_PARENTHESES_RIGHT:
							{
								return;
							}
					}
				}

				//Deal with the priority 2 binary operator
				if (binaryPriority2.Contains(op))
				{
					// The token after an operator must be "(" or the number already parsed into
					// the next slot. Another operator there makes double.Parse throw
					// FormatException.
					string strNextOperator = GetNextOperator(stringFormula);
					if (strNextOperator == OPERATOR_PARENTHESES_LEFT)
					{
						// The bracket is evaluated one slot further on, leaving its value in
						// lstOperand[nOpIndex + 1] for the operation below.
						DoOperate(ref stringFormula, ref lstOperand, nOpIndex + 1);
					}
					//We  need  to make sure  the  Converter can handle the number of parameters
					if (lstOperand.Count > (nOpIndex + 1) && (strNextOperator == OPERATOR_PARENTHESES_LEFT || double.Parse(strNextOperator) == lstOperand[nOpIndex + 1]))
					{
						switch (op)
						{
							case OPERATOR_ADD:
								{
									lstOperand[nOpIndex] = lstOperand[nOpIndex] + lstOperand[nOpIndex + 1];
									break;
								}
							case OPERATOR_SUBSTRACT:
								{
									lstOperand[nOpIndex] = lstOperand[nOpIndex] - lstOperand[nOpIndex + 1];
									break;
								}
							case OPERATOR_MULTIPLY:
								{
									lstOperand[nOpIndex] = lstOperand[nOpIndex] * lstOperand[nOpIndex + 1];
									break;
								}
							case OPERATOR_DIVIDE:
								{
									// Double division by zero does not throw: 1/0 gives infinity
									// and 0/0 gives NaN.
									lstOperand[nOpIndex] = lstOperand[nOpIndex] / lstOperand[nOpIndex + 1];
									break;
								}
							case OPERATOR_MODULO:
								{
									lstOperand[nOpIndex] = lstOperand[nOpIndex] % lstOperand[nOpIndex + 1];
									break;
								}
							default:
								{
									break;
								}
						}
						// Dropping the used slot keeps the next operand at nOpIndex+1. For
						// example, [3,4] with "*" becomes [12].
						lstOperand.RemoveAt(nOpIndex + 1);
					}
					else
					{
						throw new FormatException( "Numbers of operands did not match the numbers of operators" );
					}
				}
				//Try getting next operator
				op = GetNextOperator(stringFormula);
			}
		}


		/// <summary>
		/// Peeks at the next token without removing it. For example, "12+3" gives "12", "+3" gives
		/// "+", and "" gives empty, which ends DoOperate's loop.
		/// </summary>
		private string GetNextOperator(string strFormula)
		{
			if (strFormula == string.Empty)
			{
				return string.Empty;
			}
			else
			{
				string strNextOprator = string.Empty;
				foreach( char c in strFormula )
				{
					if( operators.Contains( c ) )
					{
						return ( strNextOprator == string.Empty ) ? c.ToString() : strNextOprator;
					}
					else
					{
						strNextOprator += c.ToString();
					}
				}
				return strNextOprator;
			}
		}
	}
}
