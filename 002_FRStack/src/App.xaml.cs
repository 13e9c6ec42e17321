using System.Windows;

namespace FRStack
{
    public partial class App : Application
    {
    }
}
