/*
 * Code-behind for a receiver panel that edits the RadioFilterViewModel held in DataContext. Its
 * button, check box and text box handlers write RIT/XIT offsets, audio pan, preset filters,
 * repeater offset, AGC level and frequency straight into that view model. Dragging on FilterShape
 * reshapes the passband: a left-button press picks a drag mode from the horizontal position and
 * captures the mouse. Each move then turns pointer movement into Hz, clamps the result per mode
 * and calls SetFilterBounds, and release ends the drag. On load and on each mode change, the
 * visual state is switched and the repeater-offset check boxes can be synced from the view model's
 * direction string.
 */
using Flex.Smoothlake.FlexLib;
using Flex.Util;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FRStack.Controls
{
    public sealed partial class RadioReceiver : UserControl
    {
        // ReSharper disable InconsistentNaming
        enum DragMode { None, TuneSlice, AdjustFilterHighCut, AdjustFilterLowCut, AdjustFilterMid };

        /// <summary>
        /// Chosen on left-button press from where the pointer lands and reset to None on release;
        /// while it is None, MouseMove only updates the hover cursor.
        /// </summary>
        private DragMode _dragMode;
        /// <summary>
        /// _startX and _startY hold the pointer position of the last applied drag step, not just
        /// the press point, because MouseMove overwrites them after each filter update. _startX is
        /// NaN until a press and again after release; a NaN delta fails the under-one-pixel test in
        /// MouseMove, so that move reaches the drag switch and returns at DragMode.None.
        /// </summary>
        private double _startX = double.NaN;
        private double _startY = double.NaN;
        private double _lastX = double.NaN;
        private double _filterMid = double.NaN;
        /// <summary>
        /// The filter-shape mouse handlers are attached after InitializeComponent, because that
        /// call is what assigns the named FilterShape element.
        /// </summary>
        public RadioReceiver()
        {
            InitializeComponent();
            FilterShape.MouseLeftButtonDown += FilterDisplay_MouseLeftButtonDown;
            FilterShape.MouseLeftButtonUp += FilterDisplay_MouseLeftButtonUp;
            FilterShape.MouseMove += FilterDisplay_MouseMove;
            FilterShape.MouseLeave += filterDisplay_MouseLeave;
        }

        /// <summary>
        /// Refreshes the view model's filter state before reading it, disables frequency entry when
        /// there is no positive frequency, and then picks the visual state from the mode. The
        /// mapping matches ModeCbAction: CW, CWL, RTTY and FDV share CWSetting, DIGL uses
        /// RTTYSetting, SAM, DIGU and FREEDV have their own states, DFM and FM use FMSetting, and a
        /// null or unlisted mode falls to OtherSetting.
        /// </summary>
        private void RadioReceiver_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                RadioFilterViewModel r = DataContext as RadioFilterViewModel;
                r.RefreshFilterState();

                if (r.Frequency <= 0)
                {
                    FrequencyTextBox.IsEnabled = false;
                }

                //Set View State
                if (r.Mode == null || (r.Mode != "CW" && r.Mode != "CWL" && r.Mode != "RTTY" && r.Mode != "FDV"))
                {
                    if (r.Mode == "DIGL")
                    {
                        VisualStateManager.GoToState(this, "RTTYSetting", true);
                    }
                    else if (r.Mode == "SAM")
                    {
                        VisualStateManager.GoToState(this, "SAMSetting", true);
                    }
                    else if (r.Mode == "DIGU")
                    {
                        VisualStateManager.GoToState(this, "DIGUSetting", true);
                    }
                    else if (r.Mode == "FREEDV")
                    {
                        VisualStateManager.GoToState(this, "FreeDVSetting", true);
                    }
                    else if (r.Mode == "DFM" || r.Mode == "FM")
                    {
                        VisualStateManager.GoToState(this, "FMSetting", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "OtherSetting", true);
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "CWSetting", true);
                    // The repeater-offset check boxes are synced from the view model's direction
                    // string only on this CWSetting branch.
                    RepeaterOffsetDirection_Changed();
                }
            }
        }

#region RIT and XIT

        /// <summary>
        /// Each of the four step buttons moves RIT or XIT by 10 Hz through the view model's setter;
        /// with no DataContext the click does nothing.
        /// </summary>
        private void Rit_minus10hz(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.RITFreq -= 10;
        }
        private void Xit_minus10hz(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.XITFreq -= 10;
        }
        private void Rit_plus10hz(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.RITFreq += 10;
        }
        private void Xit_plus10hz(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.XITFreq += 10;
        }

        /// <summary>
        /// The clear handlers set the offset to exactly 0 in the view model and do nothing without
        /// a DataContext.
        /// </summary>
        private void txtRit_Clear(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.RITFreq = 0;
        }

        private void txtXit_Clear(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.XITFreq = 0;
        }

        /// <summary>
        /// Makes the six preset check boxes behave like radio buttons. All six are cleared and the
        /// clicked one is set again, so clicking an already checked box leaves it checked instead
        /// of toggling it off. The preset is applied only when a view model is present; for
        /// example, clicking ModeCheckThree applies preset 2.
        /// </summary>
        private void XitRit_Clicked(object sender, RoutedEventArgs e)
        {
            ModeCheckOne.IsChecked = false;
            ModeCheckTwo.IsChecked = false;
            ModeCheckThree.IsChecked = false;
            ModeCheckFour.IsChecked = false;
            ModeCheckFive.IsChecked = false;
            ModeCheckSix.IsChecked = false;
            CheckBox chk = sender as CheckBox;
            if (chk == null) return;
            chk.IsChecked = true;

            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;

            // The preset is the box's place among the six.
            int settingChecked = Array.IndexOf(new[] { ModeCheckOne, ModeCheckTwo, ModeCheckThree, ModeCheckFour, ModeCheckFive, ModeCheckSix }, chk);
            r.ApplyPresetFilter(settingChecked);
        }

        #endregion RIT and XIT

        #region Audio Pan

        /// <summary>
        /// The pan buttons write fixed values: this one writes 0 and the next writes 100.
        /// </summary>
        private void ResetPan_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.AudioPan = 0;
        }

        private void FullRightPan_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            r.AudioPan = 100;
        }

        #endregion Audio Pan

        /// <summary>
        /// Keeps the three repeater-offset boxes mutually exclusive and stores the chosen
        /// FMTXOffsetDirection as its enum name string, which RepeaterOffsetDirection_Changed later
        /// parses back with Enum.Parse. A sender with any other name changes nothing.
        /// </summary>
        private void chkRpter_Clicked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk == null) return;

            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;

            switch (chk.Name)
            {
                case nameof(OffsetPlusCheck):
                    OffsetPlusCheck.IsChecked = true;
                    OffsetMinusCheck.IsChecked = false;
                    OffsetNoneCheck.IsChecked = false;
                    r.RepeaterOffsetDirection = FMTXOffsetDirection.Up.ToString();
                    break;
                case nameof(OffsetMinusCheck):
                    OffsetPlusCheck.IsChecked = false;
                    OffsetMinusCheck.IsChecked = true;
                    OffsetNoneCheck.IsChecked = false;
                    r.RepeaterOffsetDirection = FMTXOffsetDirection.Down.ToString();
                    break;
                case nameof(OffsetNoneCheck):
                    OffsetPlusCheck.IsChecked = false;
                    OffsetMinusCheck.IsChecked = false;
                    OffsetNoneCheck.IsChecked = true;
                    r.RepeaterOffsetDirection = FMTXOffsetDirection.Simplex.ToString();
                    break;
            }
        }

#region Filter Shape

        /// <summary>
        /// Ends a drag: releases the capture taken on press, returns to hover-only mode and clears
        /// the stored X positions, so a later move without a press yields NaN deltas and no filter
        /// change.
        /// </summary>
        private void FilterDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            _dragMode = DragMode.None;

            _startX = double.NaN;
            _lastX = double.NaN;
            _filterMid = double.NaN;

            e.Handled = true;
        }
        /// <summary>
        /// Drops the cursor override that MouseMove sets while hovering, so the scroll cursor does
        /// not stay after the pointer leaves the shape.
        /// </summary>
        private void filterDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Picks the drag target from the press position in FilterShape coordinates: X below 35
        /// moves the low cut, X of 86 or more moves the high cut, and anything between moves the
        /// whole passband. For example, a press at X=40 starts AdjustFilterMid. The press position
        /// seeds _startX and _startY, so the first move is measured from here.
        /// </summary>
        private void FilterDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            Point relativePoint = e.GetPosition(FilterShape);

            _startX = relativePoint.X;
            _startY = relativePoint.Y;
            _lastX = _startX;

            if (_startX < 35)
            {
                _dragMode = DragMode.AdjustFilterLowCut;
                _filterMid = r.FilterLow2;
            }
            else if (_startX >= 86)
            {
                _dragMode = DragMode.AdjustFilterHighCut;
                _filterMid = r.FilterHigh2;
            }
            else
            {
                _dragMode = DragMode.AdjustFilterMid;
                _filterMid = r.FilterHigh2 - r.FilterLow2;
            }

            // Capturing the mouse keeps MouseMove and the button-up routed to FilterShape while
            // the pointer is dragged outside it, so the drag ends wherever the button is released.
            Mouse.Capture(FilterShape);
            e.Handled = true;
        }

        /// <summary>
        /// Turns pointer movement into new filter edges. The delta since the last applied position
        /// is multiplied by a Hz-per-pixel step, truncated to 10 Hz, clamped per mode, widened to
        /// at least 50 Hz and sent through SetFilterBounds; the current position then becomes the
        /// new reference.
        /// </summary>
        private void FilterDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }

            const int NORMAL_STEP_HZ = 10;
            const int RAPID_STEP_HZ = 100;

            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            Point relativePoint = e.GetPosition(FilterShape);

            // While not dragging, the cursor previews the drag mode using the same 35 and 86 zones
            // as the press handler; CW and CWL get no preview.
            if (_dragMode == DragMode.None && r.Mode != "CW" && r.Mode != "CWL")
            {
                if (relativePoint.X < 35)
                    Mouse.OverrideCursor = Cursors.ScrollW;
                else if (relativePoint.X >= 86)
                    Mouse.OverrideCursor = Cursors.ScrollE;
                else
                    Mouse.OverrideCursor = Cursors.ScrollAll;
            }

            double totalDeltax = (relativePoint.X - _startX);
            double totalDeltaY = (relativePoint.Y - _startY);

            // Moves under one pixel on both axes are ignored without updating the reference, so
            // small moves add up until they pass a whole pixel.
            if (Math.Abs(totalDeltax) < 1 && Math.Abs(totalDeltaY) < 1)
            {
                e.Handled = true;
                return;
            }

            int newFilterLow = r.FilterLow2;
            int newFilterHigh = r.FilterHigh2;

            // The step is Hz per pixel: 10 normally, and 100 once the current width exceeds 5000
            // Hz. For example, a 3-pixel drag right moves an edge by 30 Hz on a 2700 Hz wide
            // filter, but by 300 Hz on a 6000 Hz filter.
            int step = NORMAL_STEP_HZ;
            if (Math.Abs(newFilterHigh - newFilterLow) > 5000)
            {
                step = RAPID_STEP_HZ;
            }

            // A mid drag uses only the dominant axis; movement on the smaller axis is discarded
            // for that step.
            bool isMoreVertical = Math.Abs(totalDeltaY) > Math.Abs(totalDeltax);

            switch (_dragMode)
            {
                case DragMode.None:
                    // Only hovering: the filter is left as it is.
                    return;
                // In CW and CWL, edge drags return here and a mid drag returns at the mode switch
                // below, so in those modes this handler never changes the filter.
                case DragMode.AdjustFilterHighCut:
                    if (r.Mode == "CW" || r.Mode == "CWL") return;
                    newFilterHigh += (int)(totalDeltax * step);
                    break;
                case DragMode.AdjustFilterLowCut:
                    if (r.Mode == "CW" || r.Mode == "CWL") return;
                    newFilterLow += (int)(totalDeltax * step);
                    break;
                // A vertical mid drag changes the width symmetrically. Moving down 2 pixels with
                // step 10 raises the low edge by 20 and lowers the high edge by 20, narrowing the
                // passband by 40 Hz; moving up widens it. A horizontal mid drag shifts both edges
                // by the same amount.
                case DragMode.AdjustFilterMid:
                    if (isMoreVertical)
                    {
                        newFilterLow += (int)(totalDeltaY * step);
                        newFilterHigh -= (int)(totalDeltaY * step);
                    }
                    else
                    {
                        newFilterLow += (int)(totalDeltax * step);
                        newFilterHigh += (int)(totalDeltax * step);
                    }
                    break;
            }

            // Truncate to a multiple of 10.  Note: integer division rounds toward zero
            newFilterLow = (newFilterLow / 10) * 10;
            // Example: -1234 becomes -1230 and 1239 becomes 1230, so negative edges move up and
            // positive edges move down.
            newFilterHigh = (newFilterHigh / 10) * 10;

            // Clamps per mode; a null mode, CW or CWL returns before SetFilterBounds and before
            // the reference position is updated.
            switch (r.Mode)
            {
                case null:
                case "CW":
                case "CWL":
                    return;

                // MODE_A and SAM keep the passband at or below 0 Hz, with the low edge no lower
                // than -12000. For example, low -3000 and high 20 become low -3000 and high 0.
                case "MODE_A":
                case "SAM":
                    if (newFilterHigh > 0)
                    {
                        newFilterLow = Math.Max(-12000, newFilterLow);
                        newFilterHigh = 0;
                    }
                    if (newFilterLow < -12000)
                    {
                        newFilterHigh = Math.Min(0, newFilterHigh);
                        newFilterLow = -12000;
                    }
                    break;

                // These modes straddle zero: low stays within -12000..-50 and high within
                // 50..12000. For example, low -40 and high 9000 become low -50 and high 9000.
                case "MODE_B":
                case "DFM":
                case "FM":
                case "RTTY":
                case "FDV":
                    if (newFilterLow < -12000)
                    {
                        newFilterHigh = Math.Min(12000, newFilterHigh);
                        newFilterLow = -12000;
                    }
                    if (newFilterLow > -50)
                    {
                        newFilterHigh = Math.Min(12000, newFilterHigh);
                        newFilterLow = -50;
                    }
                    if (newFilterHigh > 12000)
                    {
                        newFilterLow = Math.Max(-12000, newFilterLow);
                        newFilterHigh = 12000;
                    }
                    if (newFilterHigh < 50)
                    {
                        newFilterLow = Math.Max(-12000, newFilterLow);
                        newFilterHigh = 50;
                    }
                    break;

                // FREEDV limits come from RTTYMark and RTTYShift: low within -12000+mark ..
                // -(50+shift), and high within 50 .. mark. With mark 2125 and shift 170, low is
                // held in -9875..-220 and high in 50..2125.
                case "FREEDV":
                    int lim_high = r.RTTYMark;
                    int lim_low = -12000 + r.RTTYMark;
                    if (newFilterLow < lim_low)
                    {
                        newFilterLow = lim_low;
                    }
                    if (newFilterHigh > lim_high)
                    {
                        newFilterHigh = lim_high;
                    }

                    int blim_low = 50;
                    int blim_high = -(50 + r.RTTYShift);
                    if (newFilterLow > blim_high)
                    {
                        newFilterLow = blim_high;
                    }
                    if (newFilterHigh < blim_low)
                    {
                        newFilterHigh = blim_low;
                    }
                    break;

                // DIGL only keeps low no lower than -12000 and high no higher than 12000, so both
                // edges may sit on either side of zero.
                case "DIGL":
                    if (newFilterLow < -12000)
                    {
                        newFilterHigh = Math.Min(12000, newFilterHigh);
                        newFilterLow = -12000;
                    }
                    if (newFilterHigh <= 12000) break;
                    newFilterLow = Math.Max(-12000, newFilterLow);
                    newFilterHigh = 12000;
                    break;

                // Any other mode keeps low at or above 0 and high at or below 12000.
                default:
                    if (newFilterLow < 0)
                    {
                        newFilterHigh = Math.Min(12000, newFilterHigh);
                        newFilterLow = 0;
                    }
                    if (newFilterHigh <= 12000) break;
                    newFilterLow = Math.Max(0, newFilterLow);
                    newFilterHigh = 12000;
                    break;
            }

            // Enforce a minimum filter width
            if (newFilterHigh < (newFilterLow + 50))
            {
                // Example: low 1000 and high 1020 become low 1000 and high 1050.
                newFilterHigh = (newFilterLow + 50);
            }
            if (newFilterLow > (newFilterHigh - 50))
            {
                newFilterLow = (newFilterHigh - 50);
            }

            // Update the receiver
            r.SetFilterBounds(newFilterLow, newFilterHigh);

            // Store for use on the next event
            _startX = relativePoint.X;
            // The reference moves only after an applied update, which is why the next delta is
            // measured from this step and not from the press point.
            _startY = relativePoint.Y;
            e.Handled = true;
        }
#endregion Filter Shape

        #region Frequency TxtBox Events

        /// <summary>
        /// Decides whether a key types the current culture's decimal separator. With '.', the main
        /// period key and the numpad decimal key count; with ',', the comma key, the period key and
        /// numpad decimal all count. A culture whose separator starts with any other character
        /// makes it throw.
        /// </summary>
        private bool IsKeyADecimalSeparator(Key key)
        {
            char sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            if (sep == '.')
            {
                if (key == Key.OemPeriod)
                    return true;
                return key == Key.Decimal;
            }
            if (sep != ',') throw new Exception("Cannot process (de)localized decimal separator='" + sep + "'");
            if (key == Key.OemComma || key == Key.OemPeriod)
                return true;
            return key == Key.Decimal;
        }

        /// <summary>
        /// On Return, an integer typed into txtRit or txtXit is written to RITFreq or XITFreq. Text
        /// that does not parse, such as "12.5" or an empty box, is replaced by the view model's
        /// current value. Other keys pass through unfiltered, and without a DataContext every key
        /// is swallowed.
        /// </summary>
        private void txtRitXit_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext == null)
            {
                e.Handled = true;
                return;
            }
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;

            if (e.Key == Key.Return)
            {
                if (!(sender is TextBox txtBox)) return;
                // In case user enters text...
                if (int.TryParse(txtBox.Text, out int output) && txtBox.Text != string.Empty && txtBox.Text != null)
                {
                    string ctlName = txtBox.Name;
                    switch (ctlName)
                    {
                        case "txtRit":
                            r.RITFreq = output;
                            break;
                        case "txtXit":
                            r.XITFreq = output;
                            break;
                    }
                    e.Handled = true;
                }
                else
                {
                    // Otherwise use cached copy
                    string ctlName = txtBox.Name;
                    switch (ctlName)
                    {
                        case "txtRit":
                            txtBox.Text = r.RITFreq.ToString();
                            break;

                        case "txtXit":
                            txtBox.Text = r.XITFreq.ToString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Return or Tab commits or reverts the frequency; every other key is filtered to digits,
        /// decimal separators and editing or navigation keys.
        /// </summary>
        private void txtKeypad_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext == null)
            {
                FrequencyTextBox.Text = String.Empty;
                e.Handled = true;
                return;
            }
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;

            // Commit candidate value?
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                var freqConv = new FrequencyTextConverter();
                double inputFreq;
                // If text box has valid input, allow Key.Return to commit...
                if (!string.IsNullOrEmpty(FrequencyTextBox.Text) && Regex.IsMatch(FrequencyTextBox.Text, @"^\d+\.?\d*$"))
                {
                    // The text must be digits with at most one '.' and optional trailing digits,
                    // such as "14.074" or "7"; "14,074" fails the pattern and is reverted. The
                    // converter receives the invariant culture for this conversion.
                    inputFreq = (double)freqConv.ConvertBack(FrequencyTextBox.Text, typeof(double), null, CultureInfo.InvariantCulture);
                    // A value equal to the current frequency, or not positive, falls through to
                    // the revert path, which rewrites the text from the view model and also clears
                    // focus.
                    if (inputFreq != r.Frequency && inputFreq > 0)
                    {
                        r.Frequency = inputFreq;
                        Keyboard.ClearFocus();
                        e.Handled = true;
                        return;
                    }
                }
                // Revert to cache
                FrequencyTextBox.Text = (string)freqConv.Convert(r.Frequency, typeof(string), null, CultureInfo.InvariantCulture);
                Keyboard.ClearFocus();
                e.Handled = true;
                return;
            }

            // Guard keypad input
            if (!IsKeyADecimalSeparator(e.Key) &&
                (e.Key < Key.D0 || e.Key > Key.D9) &&
                (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
                e.Key != Key.Delete && e.Key != Key.Back &&
                e.Key != Key.Home && e.Key != Key.End &&
                e.Key != Key.Left && e.Key != Key.Right)
            {
                // Swallowing the key keeps it out of the text box, so letters, signs and other
                // punctuation never appear. Tab never gets this far because it commits above.
                e.Handled = true;
            }
        }

        /// <summary>
        /// On the first click into an unfocused box, selects all its text and focuses it, and marks
        /// the click handled so the box's own mouse handling does not run afterwards. A box that
        /// already has keyboard focus is left alone, so the caret lands normally.
        /// </summary>
        private void TxtKeypad_OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBox txtBox)) return;
            {
                if (txtBox.IsKeyboardFocusWithin) return;
                // A click inside a text box already focused should NOT re-issue SelectAll()...
                txtBox.SelectAll();
                e.Handled = true;
                txtBox.Focus();  // focusing during PreviewMouseLeftButtonDown is fine!
            }
        }
        #endregion Frequency TxtBox Events

        #region FM Events

        /// <summary>
        /// On Return, when the culture uses a comma separator, a comma is turned into a period; the
        /// text is then parsed and written to FMRepeaterOffsetFreq, or reset from the view model if
        /// parsing fails. Return never falls through to the key filter, whether or not it
        /// committed.
        /// </summary>
        private void txtRepeaterOffset_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext == null)
            {
                e.Handled = true;
                return;
            }
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;

            if (e.Key == Key.Return)
            {
                if (!(sender is TextBox txtBox)) return;
                if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    txtBox.Text = txtBox.Text.Replace(',', '.');
                }
                if (StringHelper.TryParseDouble(txtBox.Text, out double output, false) && txtBox.Text != string.Empty && txtBox.Text != null)
                {
                    if (txtBox.Name == nameof(RepeaterOffsetTextBox))
                    {
                        r.FMRepeaterOffsetFreq = output;
                    }
                    Keyboard.ClearFocus();
                    e.Handled = true;
                }
                else
                {
                    // Otherwise use cached copy
                    if (txtBox.Name == nameof(RepeaterOffsetTextBox))
                    {
                        txtBox.Text = r.FMRepeaterOffsetFreq.ToString();
                    }
                }
                return;
            }

            // Guard keypad input
            if ((e.Key < Key.D0 || e.Key > Key.D9) &&
                (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
                e.Key != Key.Delete && e.Key != Key.Back &&
                e.Key != Key.Home && e.Key != Key.End &&
                e.Key != Key.Left && e.Key != Key.Right &&
                e.Key != Key.Tab)
            {
                // Unlike the frequency box, Tab passes through here, and a decimal-separator key
                // is let through by returning before it can be swallowed.
                if (IsKeyADecimalSeparator(e.Key)) return;
                e.Handled = true;
            }
        }

        // Handles binding side-effects for FMTXOffsetDirection
        private void UpdateFMTXOffsetDirection(FMTXOffsetDirection offsetDirection)
        {
            // Sets exactly one of the three offset boxes to match the direction; any other enum
            // value leaves them unchanged.
            switch (offsetDirection)
            {
                case FMTXOffsetDirection.Up:
                    OffsetPlusCheck.IsChecked = true;
                    OffsetMinusCheck.IsChecked = false;
                    OffsetNoneCheck.IsChecked = false;
                    break;
                case FMTXOffsetDirection.Down:
                    OffsetPlusCheck.IsChecked = false;
                    OffsetMinusCheck.IsChecked = true;
                    OffsetNoneCheck.IsChecked = false;
                    break;
                case FMTXOffsetDirection.Simplex:
                    OffsetPlusCheck.IsChecked = false;
                    OffsetMinusCheck.IsChecked = false;
                    OffsetNoneCheck.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// Reads the direction string from the view model and parses it into the enum. Enum.Parse
        /// throws if the string is not a member name, so the string must be written as an
        /// FMTXOffsetDirection name, as chkRpter_Clicked does.
        /// </summary>
        private void RepeaterOffsetDirection_Changed()
        {
            if (DataContext == null) return;
            RadioFilterViewModel r = DataContext as RadioFilterViewModel;
            UpdateFMTXOffsetDirection((FMTXOffsetDirection)Enum.Parse(typeof(FMTXOffsetDirection), r.RepeaterOffsetDirection));
        }

        /// <summary>
        /// When the AGC mode changes, AGCLevel is reloaded from the stored level for that mode:
        /// AGCOffLevel when the mode reads "off" in any letter case, and AGCThreshold otherwise.
        /// </summary>
        private void AgcCbAction(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext != null)
            {
                RadioFilterViewModel r = DataContext as RadioFilterViewModel;
                if (r.AGCMode.ToUpper() == "OFF")
                {
                    r.AGCLevel = r.AGCOffLevel;
                }
                else
                {
                    r.AGCLevel = r.AGCThreshold;
                }
            }
        }

        /// <summary>
        /// Applies the same mode-to-visual-state mapping as RadioReceiver_OnLoaded on every mode
        /// selection change.
        /// </summary>
        private void ModeCbAction(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext != null)
            {
                RadioFilterViewModel r = DataContext as RadioFilterViewModel;

                //Set View State
                if (r.Mode == null || (r.Mode != "CW" && r.Mode != "CWL" && r.Mode != "RTTY" && r.Mode != "FDV"))
                {
                    if (r.Mode == "DIGL")
                    {
                        VisualStateManager.GoToState(this, "RTTYSetting", true);    
                    }
                    else if (r.Mode == "SAM")
                    {
                        VisualStateManager.GoToState(this, "SAMSetting", true);
                    }
                    else if (r.Mode == "DIGU")
                    {
                        VisualStateManager.GoToState(this, "DIGUSetting", true);
                    }
                    else if (r.Mode == "FREEDV")
                    {
                        VisualStateManager.GoToState(this, "FreeDVSetting", true);
                    }
                    else if (r.Mode == "DFM" || r.Mode == "FM")
                    {
                        VisualStateManager.GoToState(this, "FMSetting", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "OtherSetting", true);
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "CWSetting", true);
                    // Parses the offset direction directly, doing the same work as
                    // RepeaterOffsetDirection_Changed without its DataContext check, which the
                    // enclosing branch already makes.
                    UpdateFMTXOffsetDirection((FMTXOffsetDirection)Enum.Parse(typeof(FMTXOffsetDirection), r.RepeaterOffsetDirection));
                }


            }
        }

        #endregion FM Events
    }
}
