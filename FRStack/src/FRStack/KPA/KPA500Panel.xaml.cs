/*
 * Supplies the code-behind for an amplifier control panel whose bindings read from the shared
 * AmplifierHelper instance. The Off button toggles the amplifier between operate and standby
 * through that helper. The Power and Oper buttons send no commands; they only raise events so the
 * hosting code can react.
 */
using System.Windows;
using System.Windows.Controls;

namespace FRStack.KPA
{
    public sealed partial class KPA500Panel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised by the Power button; if no handler is attached, the click does nothing.
        /// </summary>
        public event RoutedEventHandler OffClick;
        public event RoutedEventHandler OnClick;

        public KPA500Panel()
        {
            InitializeComponent();

            // The XAML bindings read their values from this helper object.
            this.DataContext = AmplifierHelper.Instance;
        }

        private void RootPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Points the bindings at the helper's current Instance each time the panel is
                // shown; hiding the panel leaves the context as it is.
                this.DataContext = AmplifierHelper.Instance;
            }
        }

        private void Off_Button_Click(object sender, RoutedEventArgs e)
        {
            // While the helper is not valid, the click sends nothing.
            if (AmplifierHelper.Instance.IsValid)
            {
                // Both buttons toggle: the command sent depends on the helper's current Operate
                // flag, not on which button was pressed.
                if (AmplifierHelper.Instance.Operate)
                {
                    AmplifierHelper.Instance.SendKpaStandby();
                }
                else
                {
                    AmplifierHelper.Instance.SendKpaOperate();
                }
            }
        }

        private void Power_Button_Click(object sender, RoutedEventArgs e)
        {
            OffClick?.Invoke(this, e);

        }

        private void Oper_Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick?.Invoke(this, e);
        }
    }
}
