using System.Windows;

namespace WPF_Tren {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

    }
}
