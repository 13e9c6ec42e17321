/*
 * Builds a fixed table of 48 frequency ranges once per process and exposes it through the static
 * US_Bands property. The static constructor fills an array in ascending frequency order. Each
 * entry's SortOrder matches its index, and each lower edge starts 0.000001 above the previous
 * entry's upper edge, so the ranges run from 0.0 to 3E+06 without overlapping. Display names come
 * from StringTable lookups by integer key; some entries also name both edges, and the rest leave
 * edge names empty. The property hands out and accepts the array itself, so a replacement or
 * element change is seen by every later reader.
 */
using System.Diagnostics;

namespace FRStack.Model
{
    /// <summary>
    /// Holds no instance state; everything lives in the static field below, which every caller of
    /// the class shares.
    /// </summary>
    public sealed class Bands
    {
		/// <summary>
		/// DebuggerBrowsableState.Never hides this backing field from debugger variable windows, so
		/// the table is shown under US_Bands rather than twice.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static BandDefinition[] usBands;
		/// <summary>
		/// The runtime runs this static constructor once, before the first access to US_Bands. If
		/// any StringTable.GetString call here throws, the type fails to initialise, and every
		/// later use of Bands throws TypeInitializationException.
		/// </summary>
		static Bands()
		{
			// The length 48 equals the number of entries assigned below (indexes 0 to 47).
			// Assigning a higher index without growing the array throws IndexOutOfRangeException.
			BandDefinition[] bands = new BandDefinition[48];
			// Entries are written in ascending frequency order with SortOrder equal to the array
			// index. Keep both in step when inserting: a new entry at index 5 would shift every
			// later index and SortOrder by one.
			bands[0] = new BandDefinition
			{
				Name = StringTable.GetString(-648340176),
				SortOrder = 0,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.135699
				}
			};
			// Each lower edge sits 0.000001 above the previous upper edge. Here 0.135699 plus
			// 0.000001 gives 0.1357, and this entry ends at 0.1378, so the next one starts at
			// 0.137801.
			bands[1] = new BandDefinition
			{
				Name = StringTable.GetString(-648343938),
				SortOrder = 1,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.1357
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.1378
				}
			};
			bands[2] = new BandDefinition
			{
				Name = StringTable.GetString(-648340187),
				SortOrder = 2,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.137801
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.299999
				}
			};
			bands[3] = new BandDefinition
			{
				Name = StringTable.GetString(-648340262),
				SortOrder = 3,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.3
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.471999
				}
			};
			bands[4] = new BandDefinition
			{
				Name = StringTable.GetString(-648340273),
				SortOrder = 4,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.472
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.479
				}
			};
			bands[5] = new BandDefinition
			{
				Name = StringTable.GetString(-648340284),
				SortOrder = 5,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.479001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 0.534999
				}
			};
			// This is the first entry whose edges carry names. Entries like this take both edge
			// names from StringTable, while the entries between them use string.Empty for both.
			bands[6] = new BandDefinition
			{
				Name = StringTable.GetString(-648340231),
				SortOrder = 6,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648340241),
					Frequency = 0.535
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648340256),
					Frequency = 1.604999
				}
			};
			bands[7] = new BandDefinition
			{
				Name = StringTable.GetString(-648340335),
				SortOrder = 7,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 1.605
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 1.799999
				}
			};
			// Here the named entry ends on a round 2.0, so the next entry starts at 2.000001.
			// Before it, the preceding entry ends at 1.799999 so that this one can start at
			// exactly 1.8.
			bands[8] = new BandDefinition
			{
				Name = StringTable.GetString(-648340346),
				SortOrder = 8,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648340293),
					Frequency = 1.8
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648340310),
					Frequency = 2.0
				}
			};
			bands[9] = new BandDefinition
			{
				Name = StringTable.GetString(-648340391),
				SortOrder = 9,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 2.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 2.999999
				}
			};
			bands[10] = new BandDefinition
			{
				Name = StringTable.GetString(-648340402),
				SortOrder = 10,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 3.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 3.499999
				}
			};
			bands[11] = new BandDefinition
			{
				Name = StringTable.GetString(-648340413),
				SortOrder = 11,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648340360),
					Frequency = 3.5
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648340376),
					Frequency = 4.0
				}
			};
			bands[12] = new BandDefinition
			{
				Name = StringTable.GetString(-648340456),
				SortOrder = 12,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 4.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 5.329999
				}
			};
			bands[13] = new BandDefinition
			{
				Name = StringTable.GetString(-648340467),
				SortOrder = 13,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648340478),
					Frequency = 5.33
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648340430),
					Frequency = 5.405
				}
			};
			bands[14] = new BandDefinition
			{
				Name = StringTable.GetString(-648340446),
				SortOrder = 14,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 5.405001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 6.999999
				}
			};
			bands[15] = new BandDefinition
			{
				Name = StringTable.GetString(-648338473),
				SortOrder = 15,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338484),
					Frequency = 7.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338436),
					Frequency = 7.3
				}
			};
			bands[16] = new BandDefinition
			{
				Name = StringTable.GetString(-648338452),
				SortOrder = 16,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 7.300001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 10.099999
				}
			};
			bands[17] = new BandDefinition
			{
				Name = StringTable.GetString(-648338463),
				SortOrder = 17,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338538),
					Frequency = 10.1
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338554),
					Frequency = 10.15
				}
			};
			bands[18] = new BandDefinition
			{
				Name = StringTable.GetString(-648338506),
				SortOrder = 18,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 10.150001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 13.999999
				}
			};
			bands[19] = new BandDefinition
			{
				Name = StringTable.GetString(-648338517),
				SortOrder = 19,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338528),
					Frequency = 14.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338608),
					Frequency = 14.35
				}
			};
			bands[20] = new BandDefinition
			{
				Name = StringTable.GetString(-648338624),
				SortOrder = 20,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 14.350001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 18.067999
				}
			};
			bands[21] = new BandDefinition
			{
				Name = StringTable.GetString(-648338571),
				SortOrder = 21,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338582),
					Frequency = 18.068
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338662),
					Frequency = 18.168
				}
			};
			bands[22] = new BandDefinition
			{
				Name = StringTable.GetString(-648338678),
				SortOrder = 22,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 18.168001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 20.999999
				}
			};
			bands[23] = new BandDefinition
			{
				Name = StringTable.GetString(-648338625),
				SortOrder = 23,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338636),
					Frequency = 21.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338652),
					Frequency = 21.45
				}
			};
			bands[24] = new BandDefinition
			{
				Name = StringTable.GetString(-648338732),
				SortOrder = 24,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 21.450001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 24.889999
				}
			};
			bands[25] = new BandDefinition
			{
				Name = StringTable.GetString(-648338743),
				SortOrder = 25,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338690),
					Frequency = 24.89
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338706),
					Frequency = 24.99
				}
			};
			bands[26] = new BandDefinition
			{
				Name = StringTable.GetString(-648338786),
				SortOrder = 26,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 24.990001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 27.999999
				}
			};
			bands[27] = new BandDefinition
			{
				Name = StringTable.GetString(-648338797),
				SortOrder = 27,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338808),
					Frequency = 28.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338760),
					Frequency = 29.7
				}
			};
			bands[28] = new BandDefinition
			{
				Name = StringTable.GetString(-648338776),
				SortOrder = 28,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 29.700001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 29.999999
				}
			};
			// Entry 29 (30.0 to 49.999999) follows entry 28 (29.700001 to 29.999999). Two entries
			// with unnamed edges therefore sit back to back between the named range ending at 29.7
			// and the one starting at 50.0.
			bands[29] = new BandDefinition
			{
				Name = StringTable.GetString(-648338852),
				SortOrder = 29,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 30.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 49.999999
				}
			};
			bands[30] = new BandDefinition
			{
				Name = StringTable.GetString(-648338864),
				SortOrder = 30,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338875),
					Frequency = 50.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338826),
					Frequency = 54.0
				}
			};
			bands[31] = new BandDefinition
			{
				Name = StringTable.GetString(-648338841),
				SortOrder = 31,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 54.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 87.999999
				}
			};
			bands[32] = new BandDefinition
			{
				Name = StringTable.GetString(-648338917),
				SortOrder = 32,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338927),
					Frequency = 88.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338942),
					Frequency = 108.0
				}
			};
			bands[33] = new BandDefinition
			{
				Name = StringTable.GetString(-648338893),
				SortOrder = 33,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 108.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 143.999999
				}
			};
			bands[34] = new BandDefinition
			{
				Name = StringTable.GetString(-648338905),
				SortOrder = 34,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338980),
					Frequency = 144.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648338995),
					Frequency = 148.0
				}
			};
			bands[35] = new BandDefinition
			{
				Name = StringTable.GetString(-648338946),
				SortOrder = 35,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 148.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 221.999999
				}
			};
			bands[36] = new BandDefinition
			{
				Name = StringTable.GetString(-648338958),
				SortOrder = 36,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648338970),
					Frequency = 222.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648339052),
					Frequency = 225.0
				}
			};
			bands[37] = new BandDefinition
			{
				Name = StringTable.GetString(-648339070),
				SortOrder = 37,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 225.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 299.999999
				}
			};
			// Entries 37 and 38 are likewise both unnamed-edge entries, splitting the span from
			// 225.000001 to 419.999999 at 300.0.
			bands[38] = new BandDefinition
			{
				Name = StringTable.GetString(-648339018),
				SortOrder = 38,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 300.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 419.999999
				}
			};
			bands[39] = new BandDefinition
			{
				Name = StringTable.GetString(-648339030),
				SortOrder = 39,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648339106),
					Frequency = 420.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648339123),
					Frequency = 450.0
				}
			};
			bands[40] = new BandDefinition
			{
				Name = StringTable.GetString(-648339076),
				SortOrder = 40,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 450.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 901.999999
				}
			};
			bands[41] = new BandDefinition
			{
				Name = StringTable.GetString(-648339088),
				SortOrder = 41,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648339100),
					Frequency = 902.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648339181),
					Frequency = 928.0
				}
			};
			bands[42] = new BandDefinition
			{
				Name = StringTable.GetString(-648339198),
				SortOrder = 42,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 928.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 1239.999999
				}
			};
			bands[43] = new BandDefinition
			{
				Name = StringTable.GetString(-648339146),
				SortOrder = 43,
				LowerEdge = new Edge
				{
					Name = StringTable.GetString(-648339158),
					Frequency = 1240.0
				},
				UpperEdge = new Edge
				{
					Name = StringTable.GetString(-648339239),
					Frequency = 1300.0
				}
			};
			bands[44] = new BandDefinition
			{
				Name = StringTable.GetString(-648339256),
				SortOrder = 44,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 1300.000001
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 2999.999999
				}
			};
			// From here on the entries widen tenfold: 3000.0 to 29999.999999, then 30000.0 to
			// 299999.999999, then 300000.0 to 3E+06. None of the last four entries names its
			// edges.
			bands[45] = new BandDefinition
			{
				Name = StringTable.GetString(-648339204),
				SortOrder = 45,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 3000.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 29999.999999
				}
			};
			bands[46] = new BandDefinition
			{
				Name = StringTable.GetString(-648339215),
				SortOrder = 46,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 30000.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 299999.999999
				}
			};
			// 3E+06 is the highest value in the table. This last upper edge is written as a round
			// number, without the .999999 tail used by the entries before it.
			bands[47] = new BandDefinition
			{
				Name = StringTable.GetString(-648339226),
				SortOrder = 47,
				LowerEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 300000.0
				},
				UpperEdge = new Edge
				{
					Name = string.Empty,
					Frequency = 3E+06
				}
			};
			// The array is published through the setter only after all 48 slots are filled, so a
			// partly built array is never stored in the field.
			US_Bands = bands;
		}

		/// <summary>
		/// Returns and replaces the shared array by reference, with no copy or check. A caller that
		/// assigns null, or an array in another order, changes what every later reader of US_Bands
		/// gets.
		/// </summary>
		public static BandDefinition[] US_Bands
		{
			get
			{
				return usBands;
			}
			set
			{
				// Assignment is a plain reference swap with no validation. Once the built-in table
				// is replaced, the caller is responsible for keeping ascending order, SortOrder
				// equal to index, and the 0.000001 edge step.
				usBands = value;
			}
		}
    }
}
