/*
 * Loads this control's XAML markup, then finds the password text box and toggle button by name and
 * stores them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DominationLicenseUpdater.Views.VideoServer;

public class FirstVideoServerView : UserControl
{
    internal TextBox? textBoxPassword;
    internal Avalonia.Controls.Primitives.ToggleButton? toggleEye;

    public FirstVideoServerView()
    {
        InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        textBoxPassword = this.FindNameScope()?.Find<TextBox>("textBoxPassword");
        toggleEye = this.FindNameScope()?.Find<Avalonia.Controls.Primitives.ToggleButton>("toggleEye");
    }
}
