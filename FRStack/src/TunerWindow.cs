/*
 * Builds its controls in code and wires them to one TunerController made for this window; the
 * handlers share that controller and the radio passed in, and the status line and log change only
 * on StepStatus changes and on Cancel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flex.Smoothlake.FlexLib;

/// <summary>
/// Window of the multi-band tune sweep (TunerController): tick the bands, pick the tuner, Start.
/// Each step the controller finishes (StepStatus while not tuning) starts the next one; Cancel (or
/// closing the window) stops after the current one.
/// </summary>
public sealed class TunerWindow : Window
{
    public TunerWindow(Radio radio)
    {
        var tuner = new TunerController();
        var bands = new WrapPanel();
        foreach (var band in TunerController.BandFrequencyTable.Keys)
            bands.Children.Add(new CheckBox { Content = band, Margin = new Thickness(4) });
        var type = new ComboBox { ItemsSource = Enum.GetValues(typeof(TunerController.iTuningTypes)), SelectedIndex = 0 };
        var start = new Button { Content = "Start" };
        var cancel = new Button { Content = "Cancel" };
        var status = new TextBlock();
        var log = new ListBox { Height = 200 };

        start.Click += (s, e) =>
        {
            // With no radio, or while the controller reports Tuning, Start does nothing, so a
            // second click during a sweep starts nothing new.
            if (radio == null || tuner.Tuning) return;
            tuner.BandOrder.Clear();
            // Bands run in the order of the check boxes, which is the key order of
            // BandFrequencyTable, not the order they were ticked; with none ticked the list stays
            // empty.
            tuner.BandOrder.AddRange(bands.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Content));
            tuner.StartTuning((TunerController.iTuningTypes)type.SelectedItem, radio);
        };
        cancel.Click += (s, e) =>
        {
            tuner.Cancelled = true;
            status.Text = tuner.StepStatus;
        };
        tuner.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName != "StepStatus") return;
            status.Text = tuner.StepStatus;
            log.ItemsSource = tuner.StatusLog.ToArray();
            if (!tuner.Tuning) tuner.BeginTuneOperation(radio);
        };
        Closed += (s, e) => tuner.Cancelled = true;

        Title = "Tune sweep";
        Width = 420;
        SizeToContent = SizeToContent.Height;
        var panel = new StackPanel { Margin = new Thickness(6) };
        foreach (UIElement child in new UIElement[] { bands, type, start, cancel, status, log })
            panel.Children.Add(child);
        Content = panel;
    }
}
