/*
 * Avalonia user control whose content comes entirely from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.Guardant;

public class FinishUpdatingStageView : UserControl
{
    public FinishUpdatingStageView()
    {
        // Without this load, the control would show nothing.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
