using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace Plugin.App.Wpf.Core
{
    /// <summary>
    /// The settings window. It shows the view named by the UrlPathSegment of the view model that
    /// Router navigates to, with that view model as its DataContext.
    /// </summary>
    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen()
        {
            View = new Window
            {
                Title = "ServeSticker",
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            Router.CurrentViewModel
                .Where(viewModel => viewModel != null)
                .Subscribe(viewModel =>
                {
                    var view = (FrameworkElement)Activator.CreateInstance(
                        GetType().Assembly.GetType("Plugin.App.Wpf.Views." + viewModel.UrlPathSegment, true));
                    view.DataContext = viewModel;
                    View.Content = view;
                });
        }

        public RoutingState Router { get; } = new();

        public Window View { get; }
    }
}
