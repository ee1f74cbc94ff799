/*
 * Adds a settings button to the host's plug-ins menu, and pressing it opens the settings window on
 * a new STA thread, so the button's callback returns at once while the window runs. That thread
 * sets its own dispatcher as ReactiveUI's main-thread scheduler and keeps the log and the XML
 * configuration next to the plug-in's assembly. It then hands the services to the configurator
 * view model and shows the window modally through AppRouterScreen. The view model is disposed once
 * the window closes, then the logger, and disposing the plug-in takes the button off the menu.
 */
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows.Threading;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Wpf.Core;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App
{
    /// <summary>
    /// The class the host creates: it puts the settings button on the host's plug-ins menu.
    /// </summary>
    public class ServeStickerPlugin : IFrontPlugin
    {
        private readonly IDisposable _menuButton;

        public ServeStickerPlugin()
        {
            _menuButton = PluginContext.Integration.AddButton("ServeSticker: настройка", OpenSettings);
        }

        private static void OpenSettings(IViewManager viewManager)
        {
            var thread = new Thread(() => ShowSettings(viewManager));
            // WPF windows need an STA thread, and creating the Window on an MTA thread throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs on the settings window's own STA thread, whose dispatcher becomes the main thread
        /// scheduler before the view model is made.
        /// </summary>
        private static void ShowSettings(IViewManager viewManager)
        {
            // This must come before the view model is built, so its reactive work is scheduled on
            // the dispatcher of this thread, the one that owns the window.
            RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher.CurrentDispatcher);

            var folder = Path.GetDirectoryName(typeof(ServeStickerPlugin).Assembly.Location);
            var logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(folder, "ServeSticker.log"))
                .CreateLogger();
            var configurationService =
                new ConfigurationService<PluginConfiguration>(Path.Combine(folder, "ServeSticker.config.xml"));
            var operationService = PluginContext.Operations;
            var screen = new AppRouterScreen();

            using (var viewModel = new ServeStickerConfiguratorViewModel(
                       logger,
                       operationService,
                       configurationService,
                       new ProductGroupService(operationService),
                       new StickPrinterService(operationService),
                       new PushWooshService(configurationService.Get()),
                       new DeviceService(),
                       screen,
                       new DialogService(),
                       viewManager))
            {
                // Navigating makes AppRouterScreen create the view for this view model before
                // ShowDialog starts the window's message loop and blocks until it closes.
                screen.Router.Navigate.Execute(viewModel).Subscribe();
                screen.View.ShowDialog();
            }

            logger.Dispose();
        }

        public void Dispose()
        {
            _menuButton.Dispose();
        }
    }
}
