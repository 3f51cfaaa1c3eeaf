// Stand-in for the MessageBox.Avalonia package (served here only for Avalonia 12): the one call the
// program makes, a modal window with a title, a text and an OK button.
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace MessageBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static MessageBoxStandardWindow GetMessageBoxStandardWindow(string title, string text)
        {
            return new MessageBoxStandardWindow(title, text);
        }
    }

    public class MessageBoxStandardWindow
    {
        private readonly string _title;
        private readonly string _text;

        public MessageBoxStandardWindow(string title, string text)
        {
            _title = title;
            _text = text;
        }

        /// <summary>
        /// Returns a plain Task with no result, whereas the library's ShowDialog gives a Task of
        /// the pressed button; this stub's window offers only OK.
        /// </summary>
        public Task ShowDialog(Window owner)
        {
            var okButton = new Button { Content = "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            var window = new Window
            {
                Title = _title,
                MaxWidth = 500,
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel
                {
                    Margin = new Thickness(20),
                    Spacing = 16,
                    Children = { new TextBlock { Text = _text, TextWrapping = TextWrapping.Wrap }, okButton }
                }
            };
            okButton.Click += (_, _) => window.Close();
            return window.ShowDialog(owner);
        }
    }
}
