/*
 * Shows one of three HTML pages, stored as application resources, in the window's browser control
 * once it loads; the id passed to the constructor picks the page.
 */
using System;
using System.Windows;

namespace FRStack
{
    public sealed partial class HelpWindow : Window
    {
        private int window_id = 0;

        public HelpWindow(int windowId=0)
        {
            InitializeComponent();
            this.window_id = windowId;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Uri fileUri;
                // Id 1 gives the CWX help, id 2 the about page, and any other value, including the
                // default 0, the general help.
                if(this.window_id == 1)
                {
                    fileUri = new System.Uri("/Cwx/cwx_help.html", UriKind.Relative);
                }
                else if (this.window_id == 2)
                {
                    fileUri = new System.Uri("Resources/about.html", UriKind.Relative);
                }
                else
                {
                    fileUri = new System.Uri("/help.html", UriKind.Relative);
                }
               
                System.IO.Stream fileStream = System.Windows.Application.GetResourceStream(fileUri).Stream;
                helpBrowser.NavigateToStream(fileStream);
            }
            catch (Exception exception)
            {
                // A missing resource or failed navigation is only written to debug output and
                // never shown to the user.
                System.Diagnostics.Debug.WriteLine("Load of loca help file failed: " + exception.Message);
            }
        }
    }
}
