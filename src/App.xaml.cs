using System.Windows;

using Azotus.Database;

namespace CanopyRestore
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
