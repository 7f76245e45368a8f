using System.Windows;

namespace IRecycle.App;

public partial class App : Application
{
}
