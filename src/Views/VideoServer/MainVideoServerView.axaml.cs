/*
 * Avalonia user control whose layout is loaded from its paired XAML when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.VideoServer
{
    public class MainVideoServerView : UserControl
    {
        public MainVideoServerView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passing false skips the XAML load, leaving the control empty.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                    {
                        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
                    }
        }

        

    }
}
