/*
 * Code-behind for the Guardant first-stage view; its constructor only loads the matching XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant;

public class FirstStageView : UserControl
{
    public FirstStageView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
