/*
 * Small handler objects that MainWindow passes to events, dispatcher calls and LINQ queries, each
 * holding the state its one method needs in public fields that the caller fills first.
 * SliceSyncHandler copies a changed property from one slice onto its paired slice under sliceLock
 * and records which client is in control. CustomFunctionRunner finds a custom function by 1-based
 * number or by normalized menu name and awaits it as a hand-written asynchronous state machine.
 * The other classes pass radio, panadapter and client events on to MainWindow, show error dialogs
 * for failed functions, remove TX band settings and select band-stack entries.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using Flex.Smoothlake.FlexLib;
using Flex.UiWpfFramework;
using FRStack.Model;
namespace FRStack;

public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable, IComponentConnector, IStyleConnector
{
	private sealed partial class SliceSyncHandler
	{
		/// <summary>
		/// Copies the property named in PropertyArgs, carried in Value, from Slice onto the other
		/// slice in the same sliceMatrix row. Every branch that applies a change first stores
		/// Slice's client handle and the current UTC time, so later changes are accepted only from
		/// that client.
		/// </summary>
		internal void Apply()
		{
			// sliceLock serializes this with other users of sliceMatrix and controlClientHandle,
			// so the pair lookup and the copy see one consistent matrix.
			lock (Owner.sliceLock)
			{
				if (!Owner.ClientRadioSliceSync)
				{
					return;
				}
				// A controlClientHandle of zero means no client holds control yet, so any client's
				// slice may start a sync; otherwise only the controlling client's changes pass.
				if (Owner.controlClientHandle != 0)
				{
					if (Owner.controlClientHandle != Slice.ClientHandle)
					{
						return;
					}
				}
				char letter = Slice.Letter[0];
				// Only letters 'A' and 'B' have matrix rows, so a change on slice 'C' or later is
				// ignored.
				if (letter > 'B')
				{
					return;
				}
				// 'A' maps to row 0 and 'B' to row 1, for example 'B' - 'A' = 1.
				int row = letter - 'A';
				// Syncing needs both columns of the row filled; a letter seen on only one side has
				// no partner.
				if (Owner.sliceMatrix[row, 0] == null || Owner.sliceMatrix[row, 1] == null)
				{
					return;
				}
				// The target is whichever column does not hold the source slice, found by
				// reference comparison. If both columns hold the source itself, slice stays null
				// and nothing is copied.
				Slice slice = null;
				Slice first = Owner.sliceMatrix[row, 0];
				if ((object)first != Slice)
				{
					slice = first;
				}
				else
				{
					Slice second = Owner.sliceMatrix[row, 1];
					if ((object)second != Slice)
					{
						slice = second;
					}
				}
				if ((object)slice != null)
				{
					if (PropertyArgs.PropertyName == "DemodMode")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.DemodMode = Convert.ToString(Value);
						// After the mode is set, the source filter is copied too, but UpdateFilter
						// is called only when either edge differs, which avoids sending an
						// unchanged filter.
						if (Slice.FilterLow != slice.FilterLow || Slice.FilterHigh != slice.FilterHigh)
						{
							slice.UpdateFilter(Slice.FilterLow, Slice.FilterHigh);
						}
						return;
					}
					if (PropertyArgs.PropertyName == "FilterLow")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						// Value is converted with Convert, so it may arrive as a boxed number or
						// as a string; the unchanged edge is taken from the source slice so both
						// edges end up matching it.
						int filterLow = Convert.ToInt32(Value);
						if (slice.FilterLow != filterLow)
						{
							slice.UpdateFilter(filterLow, Slice.FilterHigh);
						}
						return;
					}
					if (PropertyArgs.PropertyName == "FilterHigh")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						int filterHigh = Convert.ToInt32(Value);
						if (slice.FilterHigh != filterHigh)
						{
							slice.UpdateFilter(Slice.FilterLow, filterHigh);
						}
						return;
					}
					// Before the frequency is set, the mode and filter are brought in line, so the
					// partner is tuned with the same demodulation settings; each is written only
					// if it differs.
					if (PropertyArgs.PropertyName == StringTable.GetString(-648319260))
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						if (Slice.DemodMode != slice.DemodMode)
						{
							slice.DemodMode = Slice.DemodMode;
						}
						if (Slice.FilterLow != slice.FilterLow || Slice.FilterHigh != slice.FilterHigh)
						{
							slice.UpdateFilter(Slice.FilterLow, Slice.FilterHigh);
						}
						// Parsing with the invariant format means a string such as "14.074" reads
						// the same whatever the machine's culture.
						slice.Freq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					if (PropertyArgs.PropertyName == "RITFreq")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RITFreq = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "RITOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RITOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "XITFreq")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.XITFreq = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "XITOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.XITOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "ANFLevel")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ANFLevel = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "ANFOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ANFOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "NBLevel")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NBLevel = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "NBOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NBOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "NRLevel")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NRLevel = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "NROn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NROn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "WNBLevel")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.WNBLevel = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "WNBOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.WNBOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "AGCThreshold")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.AGCThreshold = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "AGCMode")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						// Enum-valued properties arrive as integers and are cast straight to the
						// enum, so a number outside the defined members is passed on unchecked.
						slice.AGCMode = (AGCMode)Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "IsTransmitSlice")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.IsTransmitSlice = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "TXAnt")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.TXAnt = Convert.ToString(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "RXAnt")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RXAnt = Convert.ToString(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "FMDeviation")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMDeviation = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "FMRepeaterOffsetFreq")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						// Offset frequencies are doubles and use the invariant format, as the main
						// frequency does.
						slice.FMRepeaterOffsetFreq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					if (PropertyArgs.PropertyName == "FMToneValue")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMToneValue = Convert.ToString(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "FMTX1750")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMTX1750 = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "RepeaterOffsetDirection")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RepeaterOffsetDirection = (FMTXOffsetDirection)Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "TXOffsetFreq")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.TXOffsetFreq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					if (PropertyArgs.PropertyName == "ToneMode")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ToneMode = (FMToneMode)Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "SquelchOn")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.SquelchOn = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "SquelchLevel")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.SquelchLevel = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "RTTYMark")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RTTYMark = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "RTTYShift")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RTTYShift = Convert.ToInt32(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "LoopA")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.LoopA = Convert.ToBoolean(Value);
						return;
					}
					if (PropertyArgs.PropertyName == "LoopB")
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.LoopB = Convert.ToBoolean(Value);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Logs the chosen client and passes it to MainWindow.AddGuiClient.
	/// </summary>
	private sealed class ClientConnectedHandler
	{
		public GUIClient Client;

		public MainWindow Owner;

		public ClientConnectedHandler()
		{
		}

		internal void Handle()
		{
			TraceSource mainLog = MainWindow.mainLog;
			// The log line is written only when a trace source exists and its switch level
			// includes Information; event id 501 marks Smart Monitor selections.
			if (mainLog != null && (mainLog.Switch.Level & SourceLevels.Information) == SourceLevels.Information)
			{
				MainWindow.mainLog.TraceEvent(TraceEventType.Information, 501, "Smart Monitor: Selected client " + Client.Station);
			}
			// The second argument is null here; the client alone is passed to AddGuiClient.
			Owner.AddGuiClient(Client, null);
		}
	}

	/// <summary>
	/// Passes a panadapter property change on to MainWindow.RefreshPanadapterSlices with the
	/// panadapter and its event args.
	/// </summary>
	private sealed class PanadapterPropertyHandler
	{
		public MainWindow Owner;

		public Panadapter Panadapter;

		public PropertyChangedEventArgs PropertyArgs;

		public PanadapterPropertyHandler()
		{
		}

		internal void Invoke()
		{
			Owner.RefreshPanadapterSlices(Panadapter, PropertyArgs);
		}
	}

	private sealed class ShowFunctionErrorHandler
	{
		public Exception Error;

		public RadioFunctionClosure Owner;

		public ShowFunctionErrorHandler()
		{
		}

		/// <summary>
		/// Shows the failure of a custom stack function. Index is zero-based, so Index 0 appears as
		/// function 1, followed by the menu text and the exception message.
		/// </summary>
		internal void ShowError()
		{
			MessageDialog customMessageBox = new MessageDialog();
			customMessageBox.Show(string.Format("Failed to Execute Custom Stack Function {0} ({1})\n", Owner.Index + 1, Owner.Function.menu) + Error.Message, "Custom Function Execution Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private sealed class ShowErrorHandler
	{
		public Exception Error;

		public HotkeyInvoker Owner;

		public ShowErrorHandler()
		{
		}

		/// <summary>
		/// Shows a failed timer-driven custom function by name, with the exception message on the
		/// next line.
		/// </summary>
		internal void ShowError()
		{
			MessageDialog customMessageBox = new MessageDialog();
			customMessageBox.Show($"Failed to execute custom Timer function {Owner.FunctionName}\n" + Error.Message, "Custom Function Execution Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private sealed class TxBandRemover
	{
		public MainWindow Owner;

		public TxBandSettings BandSettings;

		public TxBandRemover()
		{
		}

		/// <summary>
		/// Removes the first TX band entry whose BandId equals BandSettings.BandId, holding the
		/// list's own lock so other users of the list cannot change it meanwhile. When several
		/// entries share the id, only the first is removed; when none matches, the list is left as
		/// it is. Any exception during the search or removal is swallowed.
		/// </summary>
		internal void RemoveMatchingTxBand()
		{
			lock (Owner.txBandSettingsList)
			{
				TxBandSettings txBandSettings = null;
				try
				{
					if (Owner.txBandSettingsList.Count > 0)
					{
						txBandSettings = Owner.txBandSettingsList.Where(MatchesBandId).FirstOrDefault();
					}
					if (txBandSettings != null)
					{
						Owner.txBandSettingsList.Remove(txBandSettings);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Predicate used by RemoveMatchingTxBand; it compares band ids only, not other settings.
		/// </summary>
		internal bool MatchesBandId(TxBandSettings settings)
		{
			return settings.BandId == BandSettings.BandId;
		}
	}

	private sealed class SliceRemovedState
	{
		public MainWindow Owner;

		public Slice Slice;

		public SliceRemovedState()
		{
		}

		/// <summary>
		/// Clears the removed slice's frequencies before RebuildSliceMatrix, so the rebuilt matrix
		/// is built without them, and then raises a property-changed notification.
		/// </summary>
		internal void ApplySlice()
		{
			Owner.RemoveSliceFreqs(Slice);
			Owner.RebuildSliceMatrix();
			Owner.NotifyPropertyChanged("Main event loop is stalled or the pseudo-monitor failed. Preventing ref cascade events");
		}
	}

	/// <summary>
	/// Asynchronous state machine that runs one custom radio function chosen by FunctionName with
	/// Argument and completes Builder with its result. State -1 means running, 0 or 1 means
	/// suspended on the numeric or the by-name call, and -2 means finished. Lookup failures and
	/// exceptions from the function become string results rather than faults.
	/// </summary>
	private sealed class CustomFunctionRunner : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<object> Builder;

		public string FunctionName;

		public object Argument;

		public MainWindow Window;

		private int FunctionIndex;

		private RadioFunctionItem Item;

		private object Result;

		private RadioFunctionItem[] Items;

		private int ItemIndex;

		private RadioFunctionItem CurrentItem;

		private string NormalizedName;

		private object ScanResult;

		private Exception CaughtException;

		private TaskAwaiter<object> Awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			object result;
			try
			{
				// States 0 and 1 are re-entries after an await; only a fresh start checks that the
				// custom function list exists.
				bool resuming = state == 0 || state == 1;
				if (!resuming && Window.CustomRadioFunctions == null)
				{
					result = string.Empty;
				}
				else
				{
					try
					{
						TaskAwaiter<object> awaiter = default(TaskAwaiter<object>);
						int awaitState = -1;
						if (resuming)
						{
							awaitState = state;
							awaiter = Awaiter;
							// The stored awaiter is cleared and the state reset to running before
							// GetResult, so a later re-entry cannot resume it twice.
							Awaiter = default(TaskAwaiter<object>);
							State = -1;
						}
						else
						{
							FunctionIndex = 0;
							bool parsed = int.TryParse(FunctionName, out FunctionIndex);
							// A number is a 1-based index: "3" with five items runs Items[2]. "0",
							// a negative number or one past the count, such as "7" with five
							// items, falls through to the name search instead.
							if (parsed && Window.CustomRadioFunctions.Items.Length >= FunctionIndex && FunctionIndex > 0)
							{
								Item = Window.CustomRadioFunctions.Items[FunctionIndex - 1];
								// The function receives a two-element array: the trigger tag
								// followed by the caller's argument.
								awaiter = Item.rfunct(new object[] { "FuncTrigger", Argument }).GetAwaiter();
								awaitState = 0;
							}
							else if (Window.CustomRadioFunctions.Items.Length != 0)
							{
								Items = Window.CustomRadioFunctions.Items;
								for (ItemIndex = 0; ItemIndex < Items.Length; ItemIndex++)
								{
									CurrentItem = Items[ItemIndex];
									// Every run of characters outside ASCII letters and digits is
									// removed before comparing, so a menu "Tune Up!" becomes
									// "TuneUp" and matches "tuneup" ignoring case. The first match
									// in list order wins.
									NormalizedName = Regex.Replace(CurrentItem.menu, "[^0-9a-zA-Z]+", string.Empty);
									if (string.Compare(NormalizedName, FunctionName, ignoreCase: true) == 0)
									{
										awaiter = CurrentItem.rfunct(new object[] { "FuncTrigger", Argument }).GetAwaiter();
										awaitState = 1;
										break;
									}
									NormalizedName = null;
									CurrentItem = null;
								}
								if (awaitState != 1)
								{
									Items = null;
								}
							}
							// When the task has already completed, execution continues below
							// without suspending; otherwise the state and awaiter are saved and
							// MoveNext is called again on completion.
							if (awaitState != -1 && !awaiter.IsCompleted)
							{
								State = awaitState;
								Awaiter = awaiter;
								CustomFunctionRunner stateMachine = this;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
								return;
							}
						}
						if (awaitState == 0)
						{
							Result = awaiter.GetResult();
							result = Result;
						}
						else if (awaitState == 1)
						{
							ScanResult = awaiter.GetResult();
							result = ScanResult;
						}
						else
						{
							// Neither a valid index nor a matching name was found, or the list was
							// empty, so the result is an empty string.
							result = string.Empty;
						}
					}
					catch (Exception ex)
					{
						CaughtException = ex;
						// An exception from starting or awaiting the function is turned into a
						// readable message, so callers get a string instead of a faulted task.
						result = "FunctionTrigger - Exception in custom function '" + FunctionName + "':" + CaughtException.Message;
					}
				}
			}
			catch (Exception exception)
			{
				// Only failures outside the inner handler, such as a Window without its list,
				// fault the task.
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
		}
	}

	private sealed class RadioFunctionClosure
	{
		public RadioFunctionItem Function;

		public MainWindow Owner;

		public int Index;

		public RadioFunctionClosure()
		{
		}

		/// <summary>
		/// Runs one stack function with a single argument. A result that is a non-empty string is
		/// shown through FunctionResultClosure on the window's dispatcher; any other result,
		/// including null or a non-string, is dropped silently.
		/// </summary>
		internal async Task Run()
		{
			try
			{
				FunctionResultClosure closure = new FunctionResultClosure();
				closure.Owner = this;
				closure.Result = await Function.rfunct(new object[] { StringTable.GetString(-648316970) });
				bool hasText = closure.Result is string && !string.IsNullOrEmpty(closure.Result as string);
				if (hasText)
				{
					InvokeHelper.BeginInvokeIfNeeded(Owner.Dispatcher, new Action(closure.ShowResult));
				}
			}
			catch (Exception ex)
			{
				// Errors are shown through the dispatcher as well, so the dialog is not built on
				// the thread that ran the function.
				ShowFunctionErrorHandler errorHandler = new ShowFunctionErrorHandler();
				errorHandler.Owner = this;
				errorHandler.Error = ex;
				InvokeHelper.BeginInvokeIfNeeded(Owner.Dispatcher, new Action(errorHandler.ShowError));
			}
		}
	}

	private sealed class PropertyChangedDispatcher
	{
		public MainWindow Owner;

		public object Sender;

		public PropertyChangedEventArgs PropertyArgs;

		public PropertyChangedDispatcher()
		{
		}

		/// <summary>
		/// Passes the sender and just the property name to HandleRadioEvent, which then works from
		/// the name and not from the full event args.
		/// </summary>
		internal void Dispatch()
		{
			Owner.HandleRadioEvent(Sender, PropertyArgs.PropertyName);
		}
	}

	/// <summary>
	/// Holds a band id and a name for use in LINQ predicates over TX band settings and
	/// transverters.
	/// </summary>
	private sealed class BandLookup
	{
		public int BandId;

		public string Name;

		public BandLookup()
		{
		}

		internal bool MatchesBandId(TxBandSettings settings)
		{
			return settings.BandId == BandId;
		}

		/// <summary>
		/// Transverters match by exact, case-sensitive name equality.
		/// </summary>
		internal bool MatchesXvtrName(Xvtr xvtr)
		{
			return xvtr.Name == Name;
		}
	}

	private sealed class BandStackSelector
	{
		public int Index;

		public BandMenuClosure Owner;

		public BandStackSelector()
		{
		}

		/// <summary>
		/// Walks the band-stack modes in order and applies the one at position Index to the active
		/// slice; Index 2 selects the third mode. An Index past the end selects nothing.
		/// </summary>
		internal void SelectBand()
		{
			int position = 0;
			foreach (BandFreqMode mode in SharedModel.Instance.bandstacks.modes)
			{
				if (position == Index)
				{
					// The active slice is read when the selection runs, not when the selector was
					// created.
					Owner.Outer.Window.SetFreqButtonClick(mode, Owner.Outer.Window.fradio.ActiveSlice.Index);
					break;
				}
				position++;
			}
		}
	}

	/// <summary>
	/// Holds one slice so a lambda or callback can share a reference to it.
	/// </summary>
	private sealed class SliceHolder
	{
		public Slice Slice;
	}

	/// <summary>
	/// Holds one GUI client for the same kind of sharing.
	/// </summary>
	private sealed class GuiClientHolder
	{
		public GUIClient GuiClient;
	}
}
