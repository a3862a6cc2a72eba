using System.Windows;

namespace PropertiesManager
{
    public partial class App : Application
    {
    }
}
