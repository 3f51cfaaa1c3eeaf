/*
 * Code-behind for the main Avalonia window, whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace DominationLicenseUpdater.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
