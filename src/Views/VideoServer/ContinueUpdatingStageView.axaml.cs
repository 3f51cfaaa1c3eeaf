/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

#nullable disable
namespace DominationLicenseUpdater.Views.VideoServer;

public class ContinueUpdatingStageView : UserControl
{
  public ContinueUpdatingStageView() => this.InitializeComponent();

  public void InitializeComponent(bool loadXaml = true)
  {
    if (!loadXaml)
      return;
    AvaloniaXamlLoader.Load(this);
  }
}
