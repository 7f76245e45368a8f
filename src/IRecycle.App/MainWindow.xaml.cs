/*
 * Builds the window from its XAML, then binds it to a new MainViewModel.
 */
using System.Windows;
using IRecycle.App.ViewModels;

namespace IRecycle.App;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new MainViewModel();
    }
}
