using System.Reflection;
using System.Windows;

namespace FRStack
{
    /// <summary>
    /// About box: product name, version and company, read from the program's assembly.
    /// </summary>
    public sealed partial class AboutWindow : Window
    {
        /// <summary>
        /// With topMost true the box stays above all other windows.
        /// </summary>
        public AboutWindow(bool topMost)
        {
            InitializeComponent();
            Topmost = topMost;

            AssemblyInfo info = new AssemblyInfo(Assembly.GetExecutingAssembly());
            productText.Text = info.ProductTitle;
            versionText.Text = "Version " + info.Version;
            companyText.Text = info.Company;
        }
    }
}
