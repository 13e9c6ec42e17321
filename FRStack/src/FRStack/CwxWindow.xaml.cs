using Flex.Smoothlake.FlexLib;
using Flex.UiWpfFramework;
using Flex.UiWpfFramework.Utils;
using Flex.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;        // For text width calculation for received CW text display.
using System.Windows.Threading;

namespace FRStack
{
    public sealed partial class CwxWindow : Window, INotifyPropertyChanged
    {
        // Number of characters that have been sent, but not shown in the '==== text ====' textblock.
        private int _chars;
        // Number of characters that were received from FlexRadio (what should be shown in the '== text ==' textblock).
        private int _cwTextReceived;

        // Backing field for Radio property.
        private Radio _radio;

        public CwxWindow()
        {
            InitializeComponent();
            DataContext = this;
        }
        private static Brush _cwRcvdBg = Brushes.Red;
        private static Brush _cwRcvdNormalBg = Brushes.White;

        public Radio fradio
        {
            get { return _radio; }
            set
            {
                // Remove events from old radio if it was set previously.
                if (_radio != null)
                {
                    _radio.PropertyChanged -= OnRadioPropertyChangedEvent;
                    _radio.GetCWX().PropertyChanged -= OnCwxPropertyChangedEvent;
                    _radio.GetCWX().CharSent -= OnCWXCharSentEventHandler;
                }

                _radio = value;

                // Add events to radio object if it was set.
                if (_radio != null)
                {
                    _radio.PropertyChanged += OnRadioPropertyChangedEvent;
                    _radio.GetCWX().PropertyChanged += OnCwxPropertyChangedEvent;
                    _radio.GetCWX().CharSent += OnCWXCharSentEventHandler;
                }

                if (_radio == null)
                {
                    // Clearing the macro list makes Macros build new entries for the next radio.
                    _macros = null;
                }

                // Bindings on these names are told to re-read them after the radio changes.
                OnPropertyChanged("GuiConnected");
                OnPropertyChanged("cwxobj");
                OnPropertyChanged("Functions");
                OnPropertyChanged("Macros");
            }

        }

        private void OnCWXCharSentEventHandler(int char_sent) // Handles recceiving a CW character back from the Radio.
        {
            // CharSent may be raised off the UI thread; the display update is marshalled to the
            // dispatcher.
            InvokeHelper.BeginInvokeIfNeeded(this.Dispatcher, new Action(() => { this.ShowReceivedCwxText(); }));

        }
        private void OnRadioPropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "MoxRadio")
            {
                // Marshalled because this touches the indicator control and the event may come
                // from a non-UI thread.
                InvokeHelper.BeginInvokeIfNeeded(this.Dispatcher, new Action(() => { RecoverFromStuckRcvdCwx(_radio.MoxRadio); }));
            }
        }

        private void RecoverFromStuckRcvdCwx(bool mox)
        {
            // If we're have a red background, and mox goes false, we need to set it back to normal.
            if (moxIndicator.Background == _cwRcvdBg && mox == false)
            {
                moxIndicator.Background = _cwRcvdNormalBg;
            }
            // if we have a normal background and we're coming out of mox, set it to the received color.
            else if (moxIndicator.Background == _cwRcvdNormalBg && mox == true)
            {
                moxIndicator.Background = _cwRcvdBg;
            }
        }

        private void OnCwxPropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Functions")
            {
                // When the radio's function texts change, every entry re-reads its text through
                // its own change notification.
                foreach (MacroEntry btn in Macros)
                {
                    btn.RaisePropertyChanged();
                }
            }
        }

        private bool _liveMode;
        public bool LiveMode
        {
            get { return _liveMode; }
            set
            {
                _liveMode = value;
                OnPropertyChanged("LiveMode");
            }
        }

        public CWX Cwx
        {
            get => fradio?.GetCWX();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private ObservableCollection<MacroEntry> _macros;
        public ObservableCollection<MacroEntry> Macros
        {
            get
            {
                // Entries are built once, and only when a radio is present. Before then this
                // returns null.
                if (Cwx != null)
                {
                    if (_macros == null)
                    {
                        ObservableCollection<MacroEntry> macros = new ObservableCollection<MacroEntry>();
                        // Twelve entries map to F1 through F12; index is 1-based.
                        for (int i = 0; i < 12; i++)
                        {
                            MacroEntry fn = new MacroEntry(this, i + 1);
                            macros.Add(fn);
                        }
                        _macros = macros;
                    }
                    return _macros;
                }
                return _macros;
            }
        }

        public void SaveAndClose()
        {
            Properties.Settings.Default.CwxWndPosition = WindowPlacement.GetPlacement(this);

            Close();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            WindowPlacement.SetPlacement(this, Properties.Settings.Default.CwxWndPosition);
            UpdateWindowSize(true);
            moxIndicator.Background = _cwRcvdNormalBg;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Properties.Settings.Default.CwxWndPosition = WindowPlacement.GetPlacement(this);
        }

        private void OnSpeedTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                int speed = Convert.ToInt32(speedTextBox.Text);
                if (Cwx.Speed != speed)
                {
                    Cwx.Speed = speed;
                    SetWindowHeight(null, null);
                }
            }
            catch
            {
                Cwx.Speed = 5;
                SetWindowHeight(null, null);
            }
        }

        private void PreviewKeyDownOnTextBox(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Return is turned into a synthetic Tab so the field's value is committed, and
                // then focus goes back to the command box.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    KeyEventArgs tabKeyDown = new KeyEventArgs(Keyboard.PrimaryDevice,
                                                                                        Keyboard.PrimaryDevice.ActiveSource, 0, System.Windows.Input.Key.Tab)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };
                    InputManager.Current.ProcessInput(tabKeyDown);
                    commandTextBox.Focus();
                }));
            }
        }


        private void PreviewTextInputOnTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed input containing a non-digit. Pasted text does not pass through
            // this check.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        // Return sends the typed text; F1 to F12 send the matching macro.
        private void OnCommandTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // In live mode Return does nothing, since characters are already sent as they are
                // typed.
                if (!LiveMode)
                {
                    InvokeHelper.BeginInvokeIfNeeded(this.Dispatcher, new Action(() => { SendButtonClick(commandTextBox, new RoutedEventArgs()); }));
                }
            }
            else if (e.Key >= Key.F1 && e.Key <= Key.F12)
            {
                e.Handled = true;
                // Relies on F1 through F12 being consecutive Key values, which gives index 0 to
                // 11.
                int index = e.Key - Key.F1;
                InvokeHelper.BeginInvokeIfNeeded(this.Dispatcher, new Action(() => { SendMacro(index); }));
            }
        }

        private void OnMacroButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MacroEntry entry = button?.DataContext as MacroEntry;
            if (entry != null)
            {
                // The macro index is 1-based, while SendMacro expects a 0-based index.
                SendMacro(entry.index - 1);
            }
        }

        private void OnMacroTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            MacroEntry entry = textBox?.DataContext as MacroEntry;
            if (entry != null)
            {
                entry.macro = textBox.Text;
            }
        }

        // Send a stored macro, either appended to the live text or straight to the radio.
        private void SendMacro(int index)
        {
            if (Cwx == null)
            {
                return;
            }

            string macro = null;
            Cwx.GetMacro(index, out macro);
            if (string.IsNullOrEmpty(macro))
            {
                return;
            }

            if (LiveMode)
            {
                commandTextBox.Text = commandTextBox.Text + " " + macro;
                commandTextBox.Select(commandTextBox.Text.Length, 0);
                // Start sending only when the radio has confirmed everything, otherwise the
                // CharSent handler sends the next character.
                if (_chars == _cwTextReceived)
                {
                    ResendOnClick();
                }
            }
            else
            {
                // The count must grow before ShowTextSentInBox runs, so the new text starts out
                // unconfirmed.
                _chars += macro.Length;
                ShowTextSentInBox(macro);
                Cwx.Send(macro);
            }
        }

        private void OnFunctionsToggleClick(object sender, RoutedEventArgs e)
        {
            UpdateWindowSize(true);
        }

        private void SendButtonClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(commandTextBox.Text) && fradio != null)
            {
                if (LiveMode)
                {
                    if (_chars == _cwTextReceived)
                    {
                        ResendOnClick();
                    }
                }
                else
                {
                    string str = commandTextBox.Text;
                    _chars += str.Length;
                    // The box is cleared before sending so that the sent text is not sent again.
                    commandTextBox.Text = string.Empty;
                    ShowTextSentInBox(str);
                    Cwx.Send(str);
                }

                commandTextBox.Focus();
            }
        }

        private void LiveModeKeyUp(object sender, TextChangedEventArgs e)
        {
            if (LiveMode && _chars == _cwTextReceived)
            {
                ResendOnClick();
            }
        }

        // Take a character from the cwTextToSend textbox and send it to the radio.
        // Get the CHAR_SENT response back from the radio and display the received text.
        private void ResendOnClick()
        {
            System.String s = commandTextBox.Text;
            int i;

            if (!string.IsNullOrEmpty(s))
            {
                // Incremented before the send so that a CharSent arriving for this character finds
                // it already counted.
                _chars = _chars + 1;                              // Add one to the total sent count.
                i = 1;
                String retval = s.Substring(0, i);              // Pull off one character from the front of the string.
                String remainder = s.Substring(i);              // Take the remainder of the string.
                commandTextBox.Text = remainder;
                commandTextBox.Select(remainder.Length, 0);

                ShowTextSentInBox(retval);

                Cwx.Send(retval);
            }

        }

        // Update the window height before we set focus to the CW text input window.
        private void SetWindowHeight(object sender, RoutedEventArgs e)
        {
            UpdateWindowSize(true);
            if (LiveMode && _chars == _cwTextReceived)
            {
                ResendOnClick();
            }
        }
        private void UpdateWindowSize(bool setfocus)
        {
            // Since we can't bind Window.Height to a saved value properly, we'll set it here in code.
            int windowheight;
            // The two heights are fixed pixel sizes, with and without the function rows. Setting
            // Min and Max as well locks the height.
            if (Properties.Settings.Default.CwxFunctionsShow == true)
                windowheight = 404;
            else
                windowheight = 154;

            this.MaxHeight = windowheight;
            this.MinHeight = windowheight;
            this.Height = windowheight;

            if (setfocus == true)
            {
                commandTextBox.Focus();
            }
            return;
        }

        private void OnClickShowFuncs(object sender, RoutedEventArgs e)
        {
            commandTextBox.Focus();
        }

        // Display a string that we received in the appropriate place.
        private void ShowTextSentInBox(System.String s)
        {
            System.String temp;
            if (!string.IsNullOrEmpty(s))
            {
                // Skip the text clearing if strings are empty.
                temp = sentTextBox.Text + s;
                // The 16 pixels are kept back from the box width. trimLeft keeps the newest end of
                // the text when the sent text no longer fits.
                temp = FitTextToWidth(temp, bkgTextBoxToSend.ActualWidth - 16, bkgTextBoxToSend.FontFamily.Source, bkgTextBoxToSend.FontSize, true);
                sentTextBox.Text = temp;
            }
            else // Pull out any existing string in the text box to send.
            {
                temp = sentTextBox.Text;
            }

            // The difference _chars - _cwTextReceived is how many trailing characters of the sent
            // text the radio has not keyed yet.
            if (_chars == _cwTextReceived)
            {
                bkgTextBoxToSend.Text = temp;
            }
            else
            {
                // Compare the length of the string with the difference between chars and cwTextReceived
                // to remove any extraneous '=' chars in the received text box when using slow sending speeds.
                int pos = temp.Length - (_chars - _cwTextReceived);
                if (pos > 0)
                {
                    bkgTextBoxToSend.Text = temp.Substring(0, pos);
                }
                else
                {
                    bkgTextBoxToSend.Text = string.Empty;
                }
            }
        }

        public static string FitTextToWidth(string source, double columnWidth, string fontFamily, double fontSize, bool trimLeft = false)
        {
            string returnString;
            // A zero width, as before the window is laid out, yields empty text rather than
            // measuring against a width that is never positive.
            if (columnWidth <= 0)
            {
                returnString = string.Empty;
            }
            else
            {

                var typeface = new Typeface(fontFamily);

                int length = source.Length;

                // Returns the sign of (width of the first i+1 characters minus the column width).
                // This works as a binary search because the width only grows with i.
                Func<int, double, int> func = (i, y) =>
                {
                    var formattedText = new FormattedText(source.Substring(0, i + 1), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, System.Windows.Media.Brushes.Black, null, TextFormattingMode.Ideal, 1);

                    double currentWidth = formattedText.WidthIncludingTrailingWhitespace;

                    return currentWidth.CompareTo(y);
                };

                int endLength = BinarySearch(length, columnWidth, func);

                // If no prefix matches the width exactly, ~endLength is the number of characters
                // that fit or nearly fit. On an exact match at index i, i+1 characters fit.
                int actualLength = endLength < 0 ? ~endLength : endLength + 1;

                // actualLength can exceed the string when all of it fits; the guard keeps
                // Substring from throwing.
                if (source.Length < actualLength)
                {
                    returnString = source;
                }
                else
                {
                    returnString = trimLeft ? source.Substring(source.Length - actualLength) : source.Substring(0, actualLength);
                }
            }

            return returnString;
        }

        public static int BinarySearch<T>(int arrEnd, T arrayToCheck, Func<int, T, int> comparer)
        {
            int result = BinarySearchRange(0, arrEnd, arrayToCheck, comparer);

            return result;
        }

        /// <summary>
        /// Returns the matching index, or else the bitwise complement of the insertion point.
        /// Example: for a range of length 5 that is entirely too narrow, the result is ~5.
        /// </summary>
        public static int BinarySearchRange<T>(int arrStart, int arrEnd, T arrayToCheck, Func<int, T, int> comparer)
        {
            int start = arrStart;
            int end = arrEnd - 1 + arrStart;

            while (start <= end)
            {
                // Written as start plus half the span so the midpoint cannot overflow when start +
                // end would.
                int middle = start + ((end - start) / 2);

                int cmpRes = comparer(middle, arrayToCheck);

                if (cmpRes == 0)
                    return middle;
                if (cmpRes < 0)
                    start = middle + 1;
                else
                    end = middle - 1;
            }
            return ~start;

        }
        // Show the received TEXT from the CWX object in the text block.
        // Cause the screen to update.
        // This is an event from the CWX object that fires whenever the radio sends back CHAR_SENT info.
        internal void ShowReceivedCwxText()
        {
            // Each CharSent event confirms one more character; this count catches up to _chars as
            // the radio keys the text.
            _cwTextReceived = _cwTextReceived + 1;                   // Add one to the count of character that we've shown in the window.

            // Check for error condition and bomb out if it happens.
            if (_cwTextReceived > _chars)
            {
                _cwTextReceived = _chars;   // We're out of sync, so bail.
                return;                     // Don't refresh the text in the window because it's corrupted.
            }
            else // Else, proceed as normal.
            {
                ShowTextSentInBox(String.Empty);

                // In live mode the next character is sent only once every earlier one is
                // confirmed, so the radio holds at most one unsent character and the rest stays
                // editable.
                if (LiveMode && _chars == _cwTextReceived)
                {
                    ResendOnClick();
                }

            }
        }

        // Catch the ESCAPE event so that we can clear the text buffer.
        private void KeyUpEventHandlerOnTextBox(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && Cwx != null)
            {
                Cwx.ClearBuffer();                           // Clear the CW text in the radio.
                // This is queued rather than called directly, so the key event finishes before the
                // one-second wait.
                Application.Current.Dispatcher.InvokeAsync(() => ClearBufferTextBoxes());
            }
        }

        // Do the same thing when we're not focused on an active textbox.
        private void KeyboardUpEvent(object sender, KeyEventArgs e)
        {
            KeyUpEventHandlerOnTextBox(sender, e);
        }

        // Clear the buffer after we've asked the radio to do so.
        // Wait 1000ms to ensure that the count of characters received is the count sent, the refresh the display.
        private void ClearBufferTextBoxes()
        {
            // This blocks the UI thread for a second so that CharSent events for the cleared text
            // are handled first. Once the counters are zeroed, any late events are clamped away by
            // ShowReceivedCwxText.
            Thread.Sleep(1000);
            sentTextBox.Text = string.Empty;
            bkgTextBoxToSend.Text = string.Empty;
            _chars = 0;                                                         // Reset the count of characters received.
            _cwTextReceived = 0;                                        // Reset the count of characters received.
        }

    }

    public static class FocusExtension
    {
        public static readonly DependencyProperty IsCtlFocusedProperty =
            DependencyProperty.RegisterAttached("IsCtlFocused", typeof(bool?), typeof(FocusExtension), new FrameworkPropertyMetadata(IsCtlFocusedChanged));

        public static bool? GetIsCtlFocused(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (bool?)element.GetValue(IsCtlFocusedProperty);
        }

        public static void SetIsCtlFocused(DependencyObject element, bool? value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(IsCtlFocusedProperty, value);
        }

        private static void IsCtlFocusedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)dependencyObject;
            // A null old value means this is the first assignment, so the focus handlers are
            // attached exactly once per element.
            if (e.OldValue == null)
            {
                frameworkElement.GotFocus += OnGotFocus;
                frameworkElement.LostFocus += OnLostFocus;
            }

            // Focus cannot be set on an invisible element; it is retried when the element becomes
            // visible.
            if (!frameworkElement.IsVisible)
                frameworkElement.IsVisibleChanged += OnElementIsVisibleChanged;

            if ((bool)e.NewValue && !frameworkElement.IsFocused)
            {
                frameworkElement.Focus();
                System.Windows.Input.Keyboard.Focus(frameworkElement);
            }
        }

        static void OnElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = (FrameworkElement)sender;
            if (frameworkElement.IsVisible == true
                && (bool)((FrameworkElement)sender).GetValue(IsCtlFocusedProperty) == true)
            {
                frameworkElement.IsVisibleChanged -= OnElementIsVisibleChanged;
                frameworkElement.Focus();

            }
        }

        static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Only the element's own focus changes count, not those bubbling up from children.
            if (e.Source == e.OriginalSource)
            {
                ((FrameworkElement)sender).SetValue(IsCtlFocusedProperty, true);
            }
        }

        static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (e.Source == e.OriginalSource)
            {
                ((FrameworkElement)sender).SetValue(IsCtlFocusedProperty, false);
            }
        }
    }
}
