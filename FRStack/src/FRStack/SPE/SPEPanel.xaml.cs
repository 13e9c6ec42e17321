/*
 * Code-behind for a WPF panel that shows the shared SPEAmplifier singleton and routes its button
 * clicks. Operate, power level, input and antenna clicks call the amplifier directly. Tune, Off
 * and On clicks are raised as events for the hosting code to handle. The panel binds to the same
 * singleton each time it is created or becomes visible.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Windows.Markup;

namespace FRStack.SPE
{
    /// <summary>
    /// Interaction logic for SPEPanel.xaml
    /// </summary>
    public sealed partial class SPEPanel : UserControl
    {
        /// <summary>
        /// Standalone usage — auto-binds to SPEAmplifier.Instance.
        /// </summary>
        public SPEPanel()
        {
            InitializeComponent();
            // Binding to the shared singleton means every panel instance shows the same amplifier
            // state.
            DataContext = SPEAmplifier.Instance;
        }

        /// <summary>
        /// Subscribers receive the panel itself as sender, not the button that was clicked.
        /// </summary>
        public event RoutedEventHandler TuneClick;
        public event RoutedEventHandler OffClick;
        public event RoutedEventHandler OnClick;

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Restores the singleton binding each time the panel becomes visible, replacing any
            // DataContext assigned since.
            if (IsVisible)
                DataContext = SPEAmplifier.Instance;
        }

        private void HandleOperateClicked(object sender, RoutedEventArgs e)
        {
            // While IsValid is false the click is silently ignored and nothing reaches the
            // amplifier.
            if (SPEAmplifier.Instance.IsValid)
                SPEAmplifier.Instance.PressOperate();
        }

        private void HandleOffClicked(object sender, RoutedEventArgs e)
        {
            // Unlike the other buttons, Off and On are not gated by IsValid, so the host receives
            // them even without a valid amplifier.
            OffClick?.Invoke(this, e);
        }

        private void HandleOnClicked(object sender, RoutedEventArgs e)
        {
            OnClick?.Invoke(this, e);
        }

        private void HandlePowerLevelClicked(object sender, RoutedEventArgs e)
        {
            if (SPEAmplifier.Instance.IsValid)
                SPEAmplifier.Instance.PressPowerLevel();
        }

        private void HandleInputClicked(object sender, RoutedEventArgs e)
        {
            if (SPEAmplifier.Instance.IsValid)
                SPEAmplifier.Instance.PressInput();
        }

        private void HandleAntennaClicked(object sender, RoutedEventArgs e)
        {
            if (SPEAmplifier.Instance.IsValid)
                SPEAmplifier.Instance.PressAntenna();
        }

        private void HandleTuneClicked(object sender, RoutedEventArgs e)
        {
            // Tune is gated by IsValid, but the tuning itself is left to the event's subscribers.
            if (SPEAmplifier.Instance.IsValid)
                TuneClick?.Invoke(this, e);
        }
    }
}
