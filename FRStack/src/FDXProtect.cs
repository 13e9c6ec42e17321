/*
 * Holds the user's full-duplex protection preferences and applies them to a connected radio. The
 * preferences come from one comma-separated application setting that Parse reads, and the static
 * constructor loads them into the shared Instance. Each call to ApplyFullDuplexRouting looks at
 * every slice other than the transmit slice. It decides whether transmitting would feed a receive
 * path the user marked as at risk. If so, it takes one protective action chosen by the Enabled
 * mode. A later call that finds no such conflict undoes the action. Because of that, the method
 * must be called again whenever slice, antenna or transmit state changes.
 */
using System;
using System.Linq;
using System.Text;
using Flex.Smoothlake.FlexLib;

/// <summary>
/// A mutable holder for a band's name, its lower and upper Edge, and its sort order. The setters
/// store values as given, with no range or ordering checks.
/// </summary>
public sealed class BandDefinition
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	string name;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	Edge lowerEdge;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	Edge upperEdge;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	int sortOrder;


	public BandDefinition()
	{
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public Edge LowerEdge
	{
		get
		{
			return lowerEdge;
		}
		set
		{
			lowerEdge = value;
		}
	}

	public Edge UpperEdge
	{
		get
		{
			return upperEdge;
		}
		set
		{
			upperEdge = value;
		}
	}

	public int SortOrder
	{
		get
		{
			return sortOrder;
		}
		set
		{
			sortOrder = value;
		}
	}


}


/// <summary>
/// Protection settings plus the runtime flag that ApplyFullDuplexRouting uses to remember an action
/// it has taken. Parse builds instances, and the static Instance holds the one loaded from
/// settings.
/// </summary>
public sealed class FullDuplexSettings
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	string enabled;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool ant1;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool ant2;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool rxA;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool rxB;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool wide;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	static FullDuplexSettings instance;

	/// <summary>
	/// Runs before the type is first used, so Instance already reflects the stored setting. A
	/// malformed setting makes Parse throw here, and the runtime reports that as a
	/// TypeInitializationException.
	/// </summary>
	static FullDuplexSettings()
	{
		LoadFromSettings();
	}

	public FullDuplexSettings()
	{
	}

	public string Enabled
	{

		get
		{
			return enabled;
		}
		set
		{
			enabled = value;
		}
	}

	public bool Ant1
	{

		get
		{
			return ant1;
		}
		set
		{
			ant1 = value;
		}
	}

	public bool Ant2
	{

		get
		{
			return ant2;
		}
		set
		{
			ant2 = value;
		}
	}

	public bool RxA
	{

		get
		{
			return rxA;
		}
		set
		{
			rxA = value;
		}
	}

	public bool RxB
	{

		get
		{
			return rxB;
		}
		set
		{
			rxB = value;
		}
	}

	public bool Wide
	{

		get
		{
			return wide;
		}
		set
		{
			wide = value;
		}
	}

	public static FullDuplexSettings Instance
	{

		get
		{
			return instance;
		}
		protected set
		{
			instance = value;
		}
	}

	public static void LoadFromSettings()
	{
		// Replaces Instance with a new object, so the previous instance's SwitchedOrTurnedOffByMe
		// flag is not carried over.
		Instance = Parse(FRStack.Properties.Settings.Default.FDXProtect);
	}

	public string ToSettingString()
	{
		// Emits the six values in the same order that Parse reads them back.
		return string.Format(StringTable.GetString(-648339301),
			Enabled, Ant1, Ant2, RxA, RxB, Wide);
	}

	public static FullDuplexSettings Parse(string s)
	{
		// A null or empty setting yields a default object: Enabled is null and every flag is
		// false, which disables protection.
		if (!string.IsNullOrEmpty(s))
		{
			string[] parms = s.Split(new char[1] { ',' });
			// Exactly six fields are required. A five-field string such as
			// "m,True,False,False,False" throws.
			if (parms.Length != 6)
			{
				throw new ApplicationException(StringTable.GetString(-648339267));
			}

			FullDuplexSettings prot = new FullDuplexSettings();
			prot.Enabled = parms[0];
			// bool.Parse accepts "True" or "False" in any case and throws FormatException for
			// anything else.
			prot.Ant1 = bool.Parse(parms[1]);
			prot.Ant2 = bool.Parse(parms[2]);
			prot.RxA = bool.Parse(parms[3]);
			prot.RxB = bool.Parse(parms[4]);
			prot.Wide = bool.Parse(parms[5]);
			return prot;
		}
		else
		{
			return new FullDuplexSettings();
		}
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	bool switchedOrTurnedOffByMe;

	public bool SwitchedOrTurnedOffByMe
	{
		get
		{
			return switchedOrTurnedOffByMe;
		}
		set
		{
			switchedOrTurnedOffByMe = value;
		}
	}


	public bool IsFdxSwitch
	{
		get
		{
			// Each Is* property is an ordinal string comparison of Enabled against a different
			// table entry.
			bool isFdx = (this.Enabled == StringTable.GetString(-648339375));
			return isFdx;
		}
	}

	public bool IsTxInhibitSwitch
	{
		get
		{
			bool isTxInhibitSwitch = (this.Enabled == StringTable.GetString(-648339386));
			return isTxInhibitSwitch;
		}
	}

	public bool IsRxaSwitch
	{
		get
		{
			bool isRXAant = (this.Enabled == StringTable.GetString(-648339332));
			return isRXAant;
		}
	}

	public bool IsRxbSwitch
	{
		get
		{
			bool isRXBant = (this.Enabled == StringTable.GetString(-648339342));
			return isRXBant;
		}
	}

	public bool IsXvtaSwitch
	{
		get
		{
			bool isXvta = (this.Enabled == StringTable.GetString(-648327449));
			return isXvta;
		}
	}

	public bool IsXvtbSwitch
	{
		get
		{
			bool isXvtb = (this.Enabled == StringTable.GetString(-648327524));
			return isXvtb;
		}
	}

	/// <summary>
	/// Returns true while a protective action taken by this object is in effect, and false
	/// otherwise.
	/// </summary>
	public bool ApplyFullDuplexRouting(Radio radio)
	{
		// Protection is off for this mode. The flag is cleared and the radio is left untouched.
		if (this.Enabled == StringTable.GetString(-648331119) || string.IsNullOrEmpty(this.Enabled))
		{
			SwitchedOrTurnedOffByMe = false;
			return SwitchedOrTurnedOffByMe;
		}

		bool badCondition = false;

		bool isOnAnt1 = false;
		bool isOnAnt2 = false;
		bool isInRxa = false;
		bool isInRxb = false;
		bool isWideOpen = false;

		Slice mySlice = radio.TransmitSlice;
		// With no transmit slice or no slices, badCondition stays false. If an action is pending,
		// this path restores it.
		if (mySlice != null && radio.SliceList.Count > 0)
		{
			foreach (Slice slice in radio.SliceList)
			{
				// Skips the transmit slice itself, matched on both Index and Letter.
				if (mySlice.Index == slice.Index && mySlice.Letter == slice.Letter)
				{
					continue;
				}

				// Antenna conflicts count only for slices whose panadapter is on the transmit
				// slice's band.
				if (mySlice.Panadapter != null && slice.Panadapter != null &&
					mySlice.Panadapter.Band == slice.Panadapter.Band)
				{
					// If slice is on my band and not the transmit slice, figure out whether
					// it is on either of the receive antennas
					if (slice.RXAnt == StringTable.GetString(-648327480))
					{
						isOnAnt1 = true;
					}
					else
					{
						if (slice.RXAnt == StringTable.GetString(-648327427))
						{
							isOnAnt2 = true;
						}
						else
						{
							if (slice.RXAnt == StringTable.GetString(-648339352))
							{
								isInRxa = true;
							}
							else
							{
								if (slice.RXAnt == StringTable.GetString(-648339427))
								{
									isInRxb = true;
								}
							}
						}
					}
				}

				// Wide counts for every non-transmit slice, whatever its band.
				if (slice.Wide)
				{
					isWideOpen = true;
				}
			}

			if (badCondition == false)
			{
				// Let's figure out if we're in one of the conditions where we might damage a
				// receiver.
				if (mySlice.TXAnt == StringTable.GetString(-648327480))
				{
					if (isOnAnt2 && Ant2 || isInRxa && RxA || isInRxb && RxB)
					{
						badCondition = true;
					}
				}
				else
				{
					if (mySlice.TXAnt == StringTable.GetString(-648327427))
					{
						if (isOnAnt1 && Ant1 || isInRxa && RxA || isInRxb && RxB)
						{
							badCondition = true;
						}
					}
				}

				// A wide slice triggers protection whatever antenna is used for transmitting.
				if (isWideOpen && (Wide))
				{
					badCondition = true;
				}
			}
		}

		// Acts only once per conflict, and only while full duplex is on. While the flag is set,
		// repeated calls do not act again.
		if (!SwitchedOrTurnedOffByMe)
		{
			if (radio.FullDuplexEnabled && badCondition)
			{
				// Let's do something about it. But only if we haven't already done the FDX
				// protection thing and are now back in receive.
				if (this.IsFdxSwitch)
				{
					radio.FullDuplexEnabled = false;
					SwitchedOrTurnedOffByMe = true;
				}
				else
				{
					if (this.IsTxInhibitSwitch)
					{
						radio.TXInhibit = true;
						SwitchedOrTurnedOffByMe = true;
					}
					else
					{
						// Picks the receive path that other slices are moved to. Any mode other
						// than FDX, TX inhibit, RXA, RXB or XVTA falls through to the last entry.
						string command;
						if (this.IsRxaSwitch)
						{
							command = StringTable.GetString(-648339352);
						}
						else if (this.IsRxbSwitch)
						{
							command = StringTable.GetString(-648339427);
						}
						else if (this.IsXvtaSwitch)
						{
							command = StringTable.GetString(-648327449);
						}
						else
						{
							command = StringTable.GetString(-648327524);
						}

						// Finally!  We are going to do something. Do the actual switching of
						// receive antennas
						foreach (Slice s in radio.SliceList)
						{
							// Here the transmit slice is excluded by Index alone, not by Index and
							// Letter.
							if (mySlice.Index != s.Index)
							{
								// Only mess with it if someone hasn't moved it or if it's not in XVT mode
								if (s.RXAnt != mySlice.TXAnt && s.RXAnt[0] != 'X')
								{
									s.RXAnt = command;
								}
							}
						}
						SwitchedOrTurnedOffByMe = true;
					}
				}
			}
		}
		else
		{
			// We did our "thing". We either switched the receive antennas or
			// turned off/on FDX. We turn off the flag so the next time we get
			// careless on CW, we will do our thing again.
			if (badCondition == false)
			{
				// If that is the case, switch things back
				if (this.IsFdxSwitch)
				{
					radio.FullDuplexEnabled = true;
				}
				else
				{
					if (this.IsTxInhibitSwitch)
					{
						radio.TXInhibit = false;
					}
				}

				SwitchedOrTurnedOffByMe = false;
			}
		}

		return SwitchedOrTurnedOffByMe;
	}
}
