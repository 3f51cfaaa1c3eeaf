/*
 * Code-behind for the Guardant new-update stage view; its constructor only loads the matching
 * XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant;

public class NewUpdateStageView : UserControl
{
    public NewUpdateStageView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
