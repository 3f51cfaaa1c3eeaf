/*
 * Avalonia user control whose constructor builds its visual content by loading the XAML markup
 * paired with this class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.VideoServer
{
    public class FinishUpdatingStageView : UserControl
    {
        public FinishUpdatingStageView()
        {
            // Without this load the control would render empty.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
