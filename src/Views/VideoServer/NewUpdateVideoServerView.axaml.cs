using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.VideoServer
{
    /// <summary>
    /// Code-behind for the licence request screen; bindings are compiled against
    /// NewUpdateStageViewModel.
    /// </summary>
    public class NewUpdateVideoServerView : UserControl
    {
        public NewUpdateVideoServerView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Passing false skips loading the markup, leaving the control without its declared
        /// children.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
