using System.Windows;

namespace Mouse_Firmware_Multiple_Update
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
