// Stand-in for the radio maker's remote-access (WAN) client: signing in goes through the
// maker's account service, which cannot be had here and is not rebuilt. This stand-in stays
// "not signed in" and lists no remote radios, so the program runs with local radios only.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Flex.Smoothlake.FlexLib;

namespace FRStack.SmartLink
{
    public sealed class SmartLinkWan : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSignedIn => false;

        public List<Radio> RemoteRadios { get; } = new List<Radio>();

        public RadioChooser RadioChooser { get; private set; }

        /// <summary>
        /// Sets up the remote side: here only the (empty) chooser window; there is no service to
        /// sign in to, so nothing changes afterwards.
        /// </summary>
        public void InitWan()
        {
            RadioChooser = new RadioChooser(this);
        }
    }

    /// <summary>
    /// Chooser of remote radios: shows the sign-in state and the (empty) remote radio list.
    /// </summary>
    public sealed class RadioChooser : Window
    {
        private readonly ListBox radioList = new ListBox { DisplayMemberPath = "Nickname", Height = 150 };

        public RadioChooser(SmartLinkWan wan)
        {
            Title = "Remote radios";
            SizeToContent = SizeToContent.WidthAndHeight;
            radioList.ItemsSource = wan.RemoteRadios;
            StackPanel panel = new StackPanel { Margin = new Thickness(8), MinWidth = 250 };
            panel.Children.Add(new TextBlock { Text = wan.IsSignedIn ? "Signed in" : "Not signed in" });
            panel.Children.Add(radioList);
            Content = panel;
        }

        public void ClearConnectedRadio()
        {
            radioList.SelectedItem = null;
        }
    }
}
