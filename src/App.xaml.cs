using System.Windows;


namespace BeldeNix
{
    // Interaction logic for App.xaml
    public partial class App : Application
    {
    }
}
