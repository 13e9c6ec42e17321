using System.Windows;

namespace FRStack
{
    /// <summary>
    /// Rotor window. MainWindow only declares a field of this type and nothing opens it, so it has
    /// no content; the heading the rotor reports is kept in ClientSession.Heading.
    /// </summary>
    public sealed partial class RotorWindow : Window
    {
        public RotorWindow()
        {
            InitializeComponent();
        }
    }
}
