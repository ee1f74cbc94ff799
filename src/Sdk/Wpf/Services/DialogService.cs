/*
 * Builds a small WPF window in code for a notification, with the title in bold, the wrapped
 * message and a default button that closes the window, and ShowNotification returns only once that
 * window is closed.
 */
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// A modal window with the message and one button that closes it.
        /// </summary>
        public void ShowNotification(string title, string message, string buttonText)
        {
            // SizeToContent with NoResize fits the window to its text, which the message's
            // MaxWidth of 400 wraps.
            var window = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize
            };
            // IsDefault lets the Enter key press this button.
            var button = new Button
            {
                Content = buttonText,
                IsDefault = true,
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(16, 4, 16, 4)
            };
            button.Click += (_, _) => window.Close();
            window.Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock { Text = title, FontWeight = FontWeights.Bold },
                    new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 8, 0, 16) },
                    button
                }
            };
            // ShowDialog blocks the caller until the window closes; like any WPF window it has to
            // be created and shown on an STA thread.
            window.ShowDialog();
        }
    }
}
