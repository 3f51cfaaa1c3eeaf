/*
 * Avalonia user control whose constructor loads its paired XAML markup through AvaloniaXamlLoader.
 */
namespace DominationLicenseUpdater.Views.Guardant;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

public class ContinueUpdatingStageView : UserControl {
public ContinueUpdatingStageView() {
InitializeComponent();
}


public void InitializeComponent(bool loadXaml = true)
{
if (loadXaml)
AvaloniaXamlLoader.Load(this);
}
}
