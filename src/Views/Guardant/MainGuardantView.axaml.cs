/*
 * Code-behind for the Guardant wizard's main view; its constructor only loads the matching XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant;

public class MainGuardantView : UserControl
{
    public MainGuardantView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
