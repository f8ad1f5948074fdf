using System.Windows;

namespace Remember_v
{
    public partial class App : Application
    {
    }
}
