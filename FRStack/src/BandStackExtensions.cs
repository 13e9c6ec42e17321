/*
 * Extension methods that keep per-band MRU lists and band stacks of saved frequency entries, and
 * copy a saved entry onto a FlexLib slice. Each band-based update maps the entry's frequency to a
 * band through FindBandByFrequency. It then finds that band's collection by case-insensitive name.
 * If none exists, it creates one keyed by the band's name and sort order and adds it. It writes
 * the entry through OverwriteIfNotWriteProtected. Slice-numbered stacks are keyed by sort order
 * instead. The two Remove methods take out one entry and drop a band whose stack becomes empty.
 * ApplyModeToSlice pushes stored settings to a slice while holding a lock on the slice object.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using System;
using System.Collections.Generic;

public static class BandStackExtensions
{
	/// <summary>
	/// Linear scan that returns the first MRU whose Name equals bandname, ignoring case. Returns
	/// null when nothing matches or the collection is empty.
	/// </summary>
	public static BandStackMRU                 FindMruByName(this SortedObservableCollection<BandStackMRU> @this, string bandname)
	{
		BandStackMRU                            __return                    = null;

		foreach (var item in @this) { if (string.Compare(item.Name, bandname, ignoreCase : true) is 0) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Same case-insensitive first-match scan as FindMruByName, over band stacks.
	/// </summary>
	public static BandStack                     FindStackByName(this SortedObservableCollection<BandStack> @this, string bandname)
	{
		BandStack                               __return                    = null;

		foreach (var item in @this) { if (string.Compare(item.Name, bandname, ignoreCase : true) is 0) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Returns the first stack whose SortOrder equals sortorder exactly, or null.
	/// </summary>
	public static BandStack                     FindStackByOrder(this SortedObservableCollection<BandStack> @this, int sortorder)
	{
		BandStack                               __return                    = null;

		foreach (var item in @this) { if (item.SortOrder == sortorder) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Records item in the MRU of the band that contains its frequency and returns what
	/// OverwriteIfNotWriteProtected returns. A frequency outside every band changes nothing and
	/// returns false. maxEntries and panwidth pass straight through, and write protection is always
	/// off.
	/// </summary>
	public static bool                          UpdateMruFrequency
				  (this SortedObservableCollection<BandStackMRU> @this, BandFreqMode item, int maxEntries, double panwidth)
	{
		bool                                    __return                    = false;

		BandStackMRU                            stackmru                    = null;

		BandDefinition                          us                          = Bands.US_Bands.FindBandByFrequency(item.Frequency);

		if (us != null)
		{
			stackmru                                                        = @this.FindMruByName(us.Name);

			if (stackmru is null)
			{
				// The new MRU takes the band's name and sort order so later FindMruByName calls
				// find it. It is filled before Add and is added even when the overwrite reports
				// false.
				stackmru                                                    = new BandStackMRU();
				stackmru                                                    .KeyValueInit(us.Name, us.SortOrder);
				__return                                                    = stackmru.OverwriteIfNotWriteProtected(item, maxEntries, panwidth, false);
				@this.Add(stackmru);
			}
			else
			{
				__return                                                    = stackmru.OverwriteIfNotWriteProtected(item, maxEntries, panwidth, false);
			}
		}

		return __return;
	}
	/// <summary>
	/// Same as UpdateMruFrequency, but for the band stacks: the match window is 0 (the same
	/// frequency only) and the caller's write-protect flag is passed through.
	/// </summary>
	public static bool                          UpdateStackFrequency
				  (this SortedObservableCollection<BandStack> @this, BandFreqMode item, int maxEntries, bool writeprotect)
	{
		bool                                    __return                    = false;

		BandStack                               stack                       = null;

		// A frequency in no band leaves the stacks untouched and the result stays false.
		BandDefinition                          us                          = Bands.US_Bands.FindBandByFrequency(item.Frequency);

		if (us != null)
		{
			stack                                                           = @this.FindStackByName(us.Name);

			if (stack is null)
			{
				stack                                                       = new BandStack();
				stack                                                       .KeyValueInit(us.Name, us.SortOrder);
				__return                                                    = stack.OverwriteIfNotWriteProtected(item, maxEntries, panwidth : 0.0, writeprotect);
				@this.Add(stack);
			}
			else
			{
				__return                                                    = stack.OverwriteIfNotWriteProtected(item, maxEntries,  panwidth : 0.0, writeprotect);
			}
		}

		return __return;
	}
	/// <summary>
	/// Keys the stack by sortorder, not by band, so a slot number reaches the same stack whatever
	/// the entry's frequency. It writes with write protection on and returns the overwrite result;
	/// the initial true is always replaced.
	/// </summary>
	public static bool                          AddOrUpdateStack
				  (this SortedObservableCollection<BandStack> @this, int sortorder, BandFreqMode item, int maxEntries, string desc)
	{
		bool                                    __return                    = true;

		BandStack                               stack                       = @this.FindStackByOrder(sortorder);

		if (stack is null)
		{
			stack											                = new BandStack();
			// Slot numbers are zero-based but the name is one-based: sortorder 0 gives "Slice #1".
			stack											                .KeyValueInit(string.Format("Slice #{0}", sortorder + 1), sortorder);

			if (desc is not null)
			{
				stack.Desc								                    = desc;
			}

			__return								                        = stack.OverwriteIfNotWriteProtected(item, maxEntries, panwidth : 0.0, writeprotect : true);
			@this.Add(stack);
		}
		else
		{
			if (desc is not null)
			{
				// An existing description is kept, and desc only fills a null or empty one, so the
				// first description given stays.
				if (string.IsNullOrEmpty(stack.Desc))
				{
					stack.Desc							                    = desc;
				}
			}

			__return								                        = stack.OverwriteIfNotWriteProtected(item, maxEntries, panwidth : 0.0, writeprotect : true);
		}

		return __return;
	}
	/// <summary>
	/// Finds the MRU for the band of item's frequency and calls AssertIsWriteDenied on it with
	/// item. If the frequency is in no band, or that band has no MRU, nothing happens.
	/// </summary>
	public static void                          ResetMruFrequency
				   (this SortedObservableCollection<BandStackMRU> @this, BandFreqMode item)
	{

		BandDefinition                          us                          = Bands.US_Bands.FindBandByFrequency(item.Frequency);

		if (us != null)
		{
			BandStackMRU __bandstack                                        = @this.FindMruByName(us.Name);

			if (__bandstack is not null)
			{
				__bandstack.AssertIsWriteDenied(item);
			}
		}
	}
	/// <summary>
	/// Removes update from the stack of the band its own frequency falls in, then adds bandstackobj
	/// to the stack of its band, creating that stack if needed. A null update skips the removal.
	/// The source stack stays even when it becomes empty. If bandstackobj lies outside every band,
	/// update is still removed and nothing is added.
	/// </summary>
	public static void                          MoveFrequencyBetweenStacks
				   (this SortedObservableCollection<BandStack>    @this, BandFreqMode update, BandFreqMode bandstackobj)
	{
		BandStack                               source                      = null;

		BandDefinition                          band                        = null;

		if (update != null)
		{
			band                                                            = Bands.US_Bands.FindBandByFrequency(update.Frequency);

			if (band is not null)
			{
				source                                                      = @this.FindStackByName(band.Name);

				if (source is not null)
				{
					// Only the stack named for update's band is searched, so a copy of the entry
					// held in another stack stays.
					source.Stack.Remove(update);
				}
			}
		}

		band                                                                = Bands.US_Bands.FindBandByFrequency(bandstackobj.Frequency);

		if (band is not null)
		{
			BandStack                               destination             = @this.FindStackByName(band.Name);

			if (destination is null)
			{
				destination                                                 = new BandStack();
				destination                                                 .KeyValueInit(band.Name, band.SortOrder);
				destination.Stack.Add(bandstackobj);
				@this.Add(destination);
			}
			else
			{
				destination.Stack.Add(bandstackobj);
			}
		}
	}
	/// <summary>
	/// Searches bands in collection order and removes entry from the first inner stack holding an
	/// item equal to it under ==, then stops, so at most one copy goes. A band whose stack becomes
	/// empty is then removed from the collection.
	/// </summary>
	public static void                          RemoveFrequencyFromMru(this SortedObservableCollection<BandStackMRU> @this, BandFreqMode entry)
	{
		BandStackMRU outerparent                                            = null;

		foreach (var outer in @this)
		{
			BandFreqMode match                                              = null;

			foreach (var inner in outer.Stack)
			{
				if (inner == entry)
				{
					match                                                   = inner;
					break;
				}
			}

			if (match != null)
			{
				outer.Stack.Remove(match);
				outerparent                                                 = outer;
				break;
			}
		}

		if (outerparent != null && outerparent.Stack.Count == 0)
		{
			// Removing the band only after the outer loop has ended keeps @this unchanged while it
			// is being enumerated.
			@this.Remove(outerparent);
		}
	}
	/// <summary>
	/// Same search and single removal as RemoveFrequencyFromMru, applied to the band stacks.
	/// </summary>
	public static void                          RemoveFrequencyFromStacks(this SortedObservableCollection<BandStack>    @this, BandFreqMode entry)
	{
		BandStack                               outerparent                 = null;

		foreach (var outer in @this)
		{
			BandFreqMode                        match                       = null;

			foreach (var inner in outer.Stack)
			{
				if (inner == entry)
				{
					match                                                   = inner;
					break;
				}
			}

			if (match is not null)
			{
				outer.Stack.Remove(match);
				outerparent                                                 = outer;
				break;
			}
		}

		// The empty check works only after entry has been removed from the inner stack.
		if (outerparent is not null && outerparent.Stack.Count == 0)
		{
			/// order of operation matters. 
			/// must  remove(entry) first.

			@this.Remove(outerparent);
		}
	}
	/// <summary>
	/// Returns the first entry whose Name equals modename ignoring case, or null.
	/// </summary>
	public static BandFreqMode                  FindModeByName(this IList<BandFreqMode> @this, string modename)
	{
		BandFreqMode                            __return                    = null;

		foreach (var item in @this) { if (string.Compare(item.Name, modename, ignoreCase : true) is 0) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Returns the first entry whose Frequency lies within tolerance of frequency, inclusive at
	/// both ends. For example, tolerance 0.005 around 14.070 accepts 14.065 through 14.075. With
	/// tolerance 0 only an exact match counts. When windows overlap, list order decides.
	/// </summary>
	public static BandFreqMode                  FindModeByFrequency(this IList<BandFreqMode> @this, double frequency, double tolerance)
	{
		BandFreqMode                            __return                    = null;

		foreach (var item in @this) { if (item.Frequency - tolerance <= frequency && frequency <= item.Frequency + tolerance) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Case-insensitive lookup of a band definition by name; null when no name matches.
	/// </summary>
	public static BandDefinition                FindBandByName(this BandDefinition[] @this, string bandfreqkey)
	{
		BandDefinition                          __return                    = null;

		foreach (BandDefinition item in Bands.US_Bands) { if (string.Compare(item.Name, bandfreqkey, ignoreCase : true) is 0) { __return = item; break; } }

		return __return;
	}
	/// <summary>
	/// Returns the first band whose lower and upper edge frequencies enclose frequency, edges
	/// included, or null. The band-based update, reset and move methods all ignore a frequency that
	/// falls between bands.
	/// </summary>
	public static BandDefinition                FindBandByFrequency(this BandDefinition[] @this, double frequency)
	{
		BandDefinition                          __return                    = null;

		foreach (BandDefinition item in Bands.US_Bands) { if(frequency >= item.LowerEdge.Frequency && frequency <= item.UpperEdge.Frequency) { __return = item; break; } }

		return __return;
	}
	public static BandFreqMode                  ApplyModeToSlice
				  (this BandFreqMode @this, Slice slotObject, bool forwardToSlot)
	{
		try
		{
			// Holding the slice object as the monitor serialises calls that share the same slice.
			lock (slotObject)
			{
				// The slice lock is cleared before any setting is written, and the stored lock
				// state is applied only after all other settings.
				if (slotObject.Lock)
				{
					slotObject.Lock             = false;
				}

				// Diversity is switched off here and set to the stored value near the end, each
				// time only when the radio allows diversity.
				if (slotObject.Radio.DiversityIsAllowed)
				{
					slotObject.DiversityOn      = false;
				}

				// For DSTAR, FM, NFM, DFM and FDV, the FM branch runs instead of the noise, offset,
				// RIT/XIT and AGC block.
				bool                            isFmMode                    = string.Compare(@this.Mode, "DSTAR", ignoreCase: true) is 0 ||
																			  string.Compare(@this.Mode,   "FM", ignoreCase: true) is 0 ||
																			  string.Compare(@this.Mode,  "NFM", ignoreCase: true) is 0 ||
																			  string.Compare(@this.Mode,  "DFM", ignoreCase: true) is 0 ||
																			  string.Compare(@this.Mode,  "FDV", ignoreCase: true) is 0;

				// A frequency of 0 or less leaves the slice on its current frequency.
				if (@this.Frequency > 0)
				{
					slotObject.Freq             = @this.Frequency; 
				}

				slotObject.DemodMode                                        = @this.Mode;
				slotObject.UpdateFilter                                     (@this.FilterLow, @this.FilterHigh);

				slotObject.AudioPan                                         = @this.AudioPan;
				slotObject.AudioGain                                        = @this.AudioGain;
				slotObject.Mute                                             = @this.Mute;

				// The RX equalizer is loaded only when the entry marks its EQ as both set and
				// valid.
				if (@this.RxEqSet && @this.RxEqIsValid)
				{
					/// find the extant eq by type.
					Equalizer                   rxEqualizer                 = slotObject.Radio.FindEqualizerByEQSelect(EqualizerSelect.RX);
					@this.EqualizerLoad         (rxEqualizer);
				}

				slotObject.RXAnt                                            = @this.RXAnt;
				slotObject.TXAnt                                            = @this.TXAnt;
				slotObject.LoopA                                            = @this.LoopA;
				slotObject.LoopB                                            = @this.LoopB;

				if (!isFmMode)
				{
					/// 'ANF':'NB/NR':'WNB'
					slotObject.ANFLevel                                     = @this.ANFLevel;
					slotObject.ANFOn                                        = @this.ANFOn;
					slotObject.WNBLevel                                     = @this.WNBLevel;
					slotObject.WNBOn                                        = @this.WNBOn;
					slotObject.NBLevel                                      = @this.NBLevel;
					slotObject.NBOn                                         = @this.NBOn;
					slotObject.NRLevel                                      = @this.NRLevel;
					slotObject.NROn                                         = @this.NROn;

					slotObject.APFLevel                                     = @this.APFLevel;
					slotObject.APFOn                                        = @this.APFOn;

					// DIGL/DIGU
					if (slotObject.DemodMode is "DIGL")
					{
						slotObject.DIGLOffset                               = @this.DIGLOffset;
					}
					if (slotObject.DemodMode is "DIGU")
					{
						slotObject.DIGUOffset                               = @this.DIGUOffset;
					}

					// RTTY Mark/Shift  
					if (slotObject.DemodMode is "RTTY")
					{
						slotObject.RTTYMark                                 = @this.RTTYMark;
						slotObject.RTTYShift                                = @this.RTTYShift;
					}

					// RIT/XIT
					slotObject.RITFreq                                      = @this.RITFreq;
					slotObject.RITOn                                        = @this.RITOn;
					slotObject.XITFreq                                      = @this.XITFreq;
					slotObject.XITOn                                        = @this.XITOn;

					// AGC Threshold & AGC Off Level
					slotObject.AGCThreshold                                 = @this.AGCThreshold;
					slotObject.AGCOffLevel                                  = @this.AGCOffLevel;

					// AGC Mode
					slotObject.AGCMode                                      = (AGCMode)Enum.Parse(typeof(AGCMode), @this.AGCMode);
				}
				else
				{
					// FM STUFF
					slotObject.ToneMode                                     = (FMToneMode)Enum.Parse(typeof(FMToneMode), @this.ToneMode);
					slotObject.FMToneValue                                  = @this.FMToneValue;

					slotObject.SquelchOn                                    = @this.SquelchOn;
					slotObject.SquelchLevel                                 = @this.SquelchLevel;

					slotObject.FMRepeaterOffsetFreq                         = @this.FMRepeaterOffsetFreq;
					slotObject.RepeaterOffsetDirection                      = (FMTXOffsetDirection)Enum.Parse(typeof(FMTXOffsetDirection), @this.RepeaterOffsetDirection);
				}

				// DAX Channel
				if (@this.DAXChannel >= 0 && @this.DAXChannel <= 8)
				{
					slotObject.DAXChannel                                   = @this.DAXChannel;
				}

				// forwardToSlot forces this slice to be the transmit slice; otherwise the entry's
				// own Transmit flag decides.
				if (forwardToSlot)
				{
					slotObject.IsTransmitSlice                              = true;
				}
				else
				{
					slotObject.IsTransmitSlice                              = @this.Transmit;
				}

				if (slotObject.Radio.DiversityIsAllowed)
				{
					slotObject.DiversityOn                                  = @this.DiversityOn;
				}

				/// lock must be 
				/// last in this 
				/// sequence, or 
				/// else!!!
				slotObject.Lock                                             = @this.Lock;

				/// replace panadapter settings from bands
				///
				if (@this.PanWidth > 0 && slotObject.Panadapter is not null)
				{
					int                         panadapterMode;

					panadapterMode                                          = @this.PanWidth;

					// PanWidth 1 and 2 select the panadapter's minimum and maximum bandwidth. Any
					// other positive value is divided by 1e6, so 200000 sets a bandwidth of 0.2.
					// Auto-centre is switched on in every case.
					switch (panadapterMode)
					{
						case 1:
						{
							slotObject.Panadapter.AutoCenter                = true;
							slotObject.Panadapter.Bandwidth                 = slotObject.Panadapter.MinBandwidth;
							break;
						}
						case 2:
						{
							slotObject.Panadapter.AutoCenter                = true;
							slotObject.Panadapter.Bandwidth                 = slotObject.Panadapter.MaxBandwidth;
							break;
						}
						default:
						{
							slotObject.Panadapter.AutoCenter                = true;
							slotObject.Panadapter.Bandwidth                 = @this.PanWidth / 1e6;
							break;
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			System.Diagnostics.Debug.WriteLine(ex.Message);
		}

		return                                                              @this;
	}
}
