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
		/// Copies a property change from one slice to its partner in the same sliceMatrix row, so
		/// paired receivers stay in step. Runs under sliceLock so concurrent changes do not
		/// interleave.
		/// </summary>
		internal void Apply()
		{
			lock (Owner.sliceLock)
			{
				bool num = !Owner.ClientRadioSliceSync;
				if (num)
				{
					return;
				}
				// Once a controlling client is recorded, changes from slices owned by any other
				// client are ignored. Zero means no client has control yet.
				bool flag = Owner.controlClientHandle != 0;
				if (flag)
				{
					uint controlClientHandle = Owner.controlClientHandle;
					if (controlClientHandle != Slice.ClientHandle)
					{
						return;
					}
				}
				// Only slices A and B are paired. The letter maps to a row, with 'A' giving 0 and
				// 'B' giving 1. Any later letter returns here. Slice.Letter must be non-empty.
				char letter = Slice.Letter[0];
				bool flag2 = letter > 'B';
				if (flag2)
				{
					return;
				}
				int num2 = (int)(letter - 65);
				// Both columns of the row must be filled, otherwise there is no partner to update.
				bool flag3 = Owner.sliceMatrix[num2, 0] == null || Owner.sliceMatrix[num2, 1] == null;
				if (flag3)
				{
					return;
				}
				Slice slice = null;
				Slice slice2 = Owner.sliceMatrix[num2, 0];
				// The partner is whichever column does not hold the changed slice. If both columns
				// hold the same slice, slice stays null and nothing is copied.
				bool flag4 = (object)slice2 != Slice;
				if (flag4)
				{
					slice = slice2;
				}
				else
				{
					Slice slice3 = Owner.sliceMatrix[num2, 1];
					bool flag5 = (object)slice3 != Slice;
					if (flag5)
					{
						slice = slice3;
					}
				}
				bool flag6 = (object)slice == null;
				if (!flag6)
				{
					bool flag7 = PropertyArgs.PropertyName == "DemodMode";
					if (flag7)
					{
						// Each handled property claims control for this slice's client and stamps
						// the sync time before writing to the partner.
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.DemodMode = Convert.ToString(Value);
						// After a mode change the filter is copied too, because changing mode on
						// the partner may leave it with its own filter edges.
						bool flag8 = Slice.FilterLow != slice.FilterLow || Slice.FilterHigh != slice.FilterHigh;
						if (flag8)
						{
							slice.UpdateFilter(Slice.FilterLow, Slice.FilterHigh);
						}
						return;
					}
					bool flag9 = PropertyArgs.PropertyName == "FilterLow";
					if (flag9)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						int num3 = Convert.ToInt32(Value);
						bool flag10 = slice.FilterLow != num3;
						if (flag10)
						{
							// UpdateFilter takes both edges, so the unchanged edge is taken from
							// the source slice.
							slice.UpdateFilter(num3, Slice.FilterHigh);
						}
						return;
					}
					bool flag11 = PropertyArgs.PropertyName == "FilterHigh";
					if (flag11)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						int num4 = Convert.ToInt32(Value);
						bool flag12 = slice.FilterHigh != num4;
						if (flag12)
						{
							slice.UpdateFilter(Slice.FilterLow, num4);
						}
						return;
					}
					bool flag13 = PropertyArgs.PropertyName == StringTable.GetString(-648319260);
					if (flag13)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						// Mode and filter are aligned before the frequency is set, so the partner
						// tunes with matching settings.
						bool flag14 = Slice.DemodMode != slice.DemodMode;
						if (flag14)
						{
							slice.DemodMode = Slice.DemodMode;
						}
						bool flag15 = Slice.FilterLow != slice.FilterLow || Slice.FilterHigh != slice.FilterHigh;
						if (flag15)
						{
							slice.UpdateFilter(Slice.FilterLow, Slice.FilterHigh);
						}
						// Frequencies are parsed with invariant culture so a decimal point is read
						// the same under any locale.
						slice.Freq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					bool flag16 = PropertyArgs.PropertyName == "RITFreq";
					if (flag16)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RITFreq = Convert.ToInt32(Value);
						return;
					}
					bool flag17 = PropertyArgs.PropertyName == "RITOn";
					if (flag17)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RITOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag18 = PropertyArgs.PropertyName == "XITFreq";
					if (flag18)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.XITFreq = Convert.ToInt32(Value);
						return;
					}
					bool flag19 = PropertyArgs.PropertyName == "XITOn";
					if (flag19)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.XITOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag20 = PropertyArgs.PropertyName == "ANFLevel";
					if (flag20)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ANFLevel = Convert.ToInt32(Value);
						return;
					}
					bool flag21 = PropertyArgs.PropertyName == "ANFOn";
					if (flag21)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ANFOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag22 = PropertyArgs.PropertyName == "NBLevel";
					if (flag22)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NBLevel = Convert.ToInt32(Value);
						return;
					}
					bool flag23 = PropertyArgs.PropertyName == "NBOn";
					if (flag23)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NBOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag24 = PropertyArgs.PropertyName == "NRLevel";
					if (flag24)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NRLevel = Convert.ToInt32(Value);
						return;
					}
					bool flag25 = PropertyArgs.PropertyName == "NROn";
					if (flag25)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.NROn = Convert.ToBoolean(Value);
						return;
					}
					bool flag26 = PropertyArgs.PropertyName == "WNBLevel";
					if (flag26)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.WNBLevel = Convert.ToInt32(Value);
						return;
					}
					bool flag27 = PropertyArgs.PropertyName == "WNBOn";
					if (flag27)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.WNBOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag28 = PropertyArgs.PropertyName == "AGCThreshold";
					if (flag28)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.AGCThreshold = Convert.ToInt32(Value);
						return;
					}
					bool flag29 = PropertyArgs.PropertyName == "AGCMode";
					if (flag29)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						// Enum values arrive as their integer form and are cast back.
						slice.AGCMode = (AGCMode)Convert.ToInt32(Value);
						return;
					}
					bool flag30 = PropertyArgs.PropertyName == "IsTransmitSlice";
					if (flag30)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.IsTransmitSlice = Convert.ToBoolean(Value);
						return;
					}
					bool flag31 = PropertyArgs.PropertyName == "TXAnt";
					if (flag31)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.TXAnt = Convert.ToString(Value);
						return;
					}
					bool flag32 = PropertyArgs.PropertyName == "RXAnt";
					if (flag32)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RXAnt = Convert.ToString(Value);
						return;
					}
					bool flag33 = PropertyArgs.PropertyName == "FMDeviation";
					if (flag33)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMDeviation = Convert.ToInt32(Value);
						return;
					}
					bool flag34 = PropertyArgs.PropertyName == "FMRepeaterOffsetFreq";
					if (flag34)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMRepeaterOffsetFreq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					bool flag35 = PropertyArgs.PropertyName == "FMToneValue";
					if (flag35)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMToneValue = Convert.ToString(Value);
						return;
					}
					bool flag36 = PropertyArgs.PropertyName == "FMTX1750";
					if (flag36)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.FMTX1750 = Convert.ToBoolean(Value);
						return;
					}
					bool flag37 = PropertyArgs.PropertyName == "RepeaterOffsetDirection";
					if (flag37)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RepeaterOffsetDirection = (FMTXOffsetDirection)Convert.ToInt32(Value);
						return;
					}
					bool flag38 = PropertyArgs.PropertyName == "TXOffsetFreq";
					if (flag38)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.TXOffsetFreq = Convert.ToDouble(Value, NumberFormatInfo.InvariantInfo);
						return;
					}
					bool flag39 = PropertyArgs.PropertyName == "ToneMode";
					if (flag39)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.ToneMode = (FMToneMode)Convert.ToInt32(Value);
						return;
					}
					bool flag40 = PropertyArgs.PropertyName == "SquelchOn";
					if (flag40)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.SquelchOn = Convert.ToBoolean(Value);
						return;
					}
					bool flag41 = PropertyArgs.PropertyName == "SquelchLevel";
					if (flag41)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.SquelchLevel = Convert.ToInt32(Value);
						return;
					}
					bool flag42 = PropertyArgs.PropertyName == "RTTYMark";
					if (flag42)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RTTYMark = Convert.ToInt32(Value);
						return;
					}
					bool flag43 = PropertyArgs.PropertyName == "RTTYShift";
					if (flag43)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.RTTYShift = Convert.ToInt32(Value);
						return;
					}
					bool flag44 = PropertyArgs.PropertyName == "LoopA";
					if (flag44)
					{
						Owner.controlClientHandle = Slice.ClientHandle;
						Owner.lastUtcSync = DateTime.UtcNow;
						slice.LoopA = Convert.ToBoolean(Value);
						return;
					}
					bool flag45 = PropertyArgs.PropertyName == "LoopB";
					if (flag45)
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

	private sealed class ClientConnectedHandler
	{
		public GUIClient Client;

		public MainWindow Owner;

		public ClientConnectedHandler()
		{
		}

		/// <summary>
		/// Logs the selection only when the log exists and its switch passes Information, then
		/// hands the client on.
		/// </summary>
		internal void Handle()
		{
			TraceSource mainLog = MainWindow.mainLog;
			bool num;
			if (mainLog == null)
			{
				num = false;
			}
			else
			{
				SourceLevels level = mainLog.Switch.Level;
				bool flag = (level & SourceLevels.Information) == SourceLevels.Information;
				num = flag;
			}
			bool flag2 = num;
			if (flag2)
			{
				MainWindow.mainLog.TraceEvent(TraceEventType.Information, 501, "Smart Monitor: Selected client " + Client.Station);
			}
			Owner.AddGuiClient(Client, null);
		}
	}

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

		internal void ShowError()
		{
			MessageDialog customMessageBox = new MessageDialog();
			// Index is 0-based, so it is shown plus one to the user.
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
		/// Removes at most one settings entry with the same BandId, the first found. The lock is
		/// taken on the list itself, so other users of the list must lock the same object. Errors
		/// from lookup or removal are swallowed.
		/// </summary>
		internal void RemoveMatchingTxBand()
		{
			lock (Owner.txBandSettingsList)
			{
				TxBandSettings txBandSettings = null;
				try
				{
					bool flag = Owner.txBandSettingsList.Count > 0;
					if (flag)
					{
						txBandSettings = Owner.txBandSettingsList.Where(MatchesBandId).FirstOrDefault();
					}
					bool flag2 = txBandSettings != null;
					if (flag2)
					{
						Owner.txBandSettingsList.Remove(txBandSettings);
					}
				}
				catch
				{
				}
			}
		}

		internal bool MatchesBandId(TxBandSettings a)
		{
			bool flag = a.BandId == BandSettings.BandId;
			return flag;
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
		/// Order matters here. Stored frequencies for the removed slice are cleared before the
		/// follow-up calls run.
		/// </summary>
		internal void ApplySlice()
		{
			Owner.RemoveSliceFreqs(Slice);
			Owner.RebuildSliceMatrix();
			Owner.NotifyPropertyChanged("Main event loop is stalled or the pseudo-monitor failed. Preventing ref cascade events");
		}
	}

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

		/// <summary>
		/// Hand-built async state machine. State -1 means running or not yet started, 0 means
		/// suspended on a call by number, 1 means suspended on a call by name, and -2 means
		/// finished. Keep these values in step with the checks below.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			object result;
			try
			{
				// On resume, the null check on CustomRadioFunctions is skipped so a function
				// already started is not dropped if the list is cleared while it awaits.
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
							Awaiter = default(TaskAwaiter<object>);
							State = -1;
						}
						else
						{
							FunctionIndex = 0;
							bool parsed = int.TryParse(FunctionName, out FunctionIndex);
							// FunctionName is read as a 1-based index first. For example "3" runs
							// Items[2], while "0", a negative number, or a value above Length
							// falls through to the name search.
							if (parsed && Window.CustomRadioFunctions.Items.Length >= FunctionIndex && FunctionIndex > 0)
							{
								Item = Window.CustomRadioFunctions.Items[FunctionIndex - 1];
								awaiter = ((Func<object[], Task<object>>)Item.rfunct)(new object[] { "FuncTrigger", Argument }).GetAwaiter();
								awaitState = 0;
							}
							else if (Window.CustomRadioFunctions.Items.Length != 0)
							{
								Items = Window.CustomRadioFunctions.Items;
								for (ItemIndex = 0; ItemIndex < Items.Length; ItemIndex++)
								{
									CurrentItem = Items[ItemIndex];
									// Menu captions are reduced to letters and digits before
									// comparing. For example "Tune ATU!" matches "tuneatu",
									// because the comparison also ignores case.
									NormalizedName = Regex.Replace(CurrentItem.menu, "[^0-9a-zA-Z]+", string.Empty);
									if (string.Compare(NormalizedName, FunctionName, ignoreCase: true) == 0)
									{
										awaiter = ((Func<object[], Task<object>>)CurrentItem.rfunct)(new object[] { "FuncTrigger", Argument }).GetAwaiter();
										awaitState = 1;
										break;
									}
									NormalizedName = null;
									CurrentItem = null;
								}
								// Items is kept only while a by-name call is pending, so nothing
								// from a failed search stays on the machine.
								if (awaitState != 1)
								{
									Items = null;
								}
							}
							// Only suspend when an awaiter exists and is not yet complete. A
							// synchronously completed task falls straight through to GetResult,
							// and no match yields string.Empty.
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
							result = string.Empty;
						}
					}
					catch (Exception ex)
					{
						CaughtException = ex;
						result = "FunctionTrigger - Exception in custom function '" + FunctionName + "':" + CaughtException.Message;
					}
				}
			}
			catch (Exception exception)
			{
				// Only failures outside the inner handler fault the task.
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
		/// Runs a stack function with a trigger argument. A non-empty string result is shown on the
		/// UI thread, and an exception is reported in a message box there instead of escaping.
		/// </summary>
		internal async Task Run()
		{
			try
			{
				FunctionResultClosure closure = new FunctionResultClosure();
				closure.Owner = this;
				closure.Result = await ((Func<object[], Task<object>>)Function.rfunct)(new object[] { StringTable.GetString(-648316970) });
				// Only a non-empty string counts as output. null and other result types are
				// ignored.
				bool hasText = closure.Result is string && !string.IsNullOrEmpty(closure.Result as string);
				if (hasText)
				{
					InvokeHelper.BeginInvokeIfNeeded(Owner.Dispatcher, new Action(closure.ShowResult));
				}
			}
			catch (Exception ex)
			{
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

		internal void Dispatch()
		{
			Owner.HandleRadioEvent(Sender, PropertyArgs.PropertyName);
		}
	}

	private sealed class BandLookup
	{
		public int BandId;

		public string Name;

		public BandLookup()
		{
		}

		internal bool MatchesBandId(TxBandSettings a)
		{
			return a.BandId == BandId;
		}

		internal bool MatchesXvtrName(Xvtr a)
		{
			return a.Name == Name;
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
		/// Walks the stored band stack entries until the one at Index is reached and tunes the
		/// active slice to it. An Index past the end does nothing.
		/// </summary>
		internal void SelectBand()
		{
			int num = 0;
			foreach (BandFreqMode mode in SharedModel.Instance.bandstacks.modes)
			{
				bool flag = num == Index;
				if (flag)
				{
					Owner.Outer.Window.SetFreqButtonClick(mode, Owner.Outer.Window.fradio.ActiveSlice.Index);
					break;
				}
				num++;
			}
		}
	}

	private sealed class SliceHolder
	{
		public Slice Slice;
	}

	private sealed class GuiClientHolder
	{
		public GUIClient GuiClient;
	}
}
