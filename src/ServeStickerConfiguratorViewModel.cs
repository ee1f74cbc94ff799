/*
 * Backs a WPF settings screen for serve stickers: a scanner COM port, a sticker printer, test push
 * messages and the product groups the plugin may use. The full group tree is kept in one list, and
 * a sorted, search-filtered copy of it is shown to the view. Before each rebuild of the shown
 * copy, the checkbox states are written back into the full tree, so ticks survive a new search.
 * Loading the configuration marks the tree from the saved group ids. Saving collects every ticked
 * id at any depth and stores it with the chosen port. Device checks and test sends turn their
 * results into per-device status text and state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Wpf.Core;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;
using Serilog;


namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Screen model for the configurator view. Commands run their work through Rx on the
    /// main-thread scheduler, and their exceptions are logged rather than rethrown.
    /// </summary>
    public class ServeStickerConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the list pipeline, the search subscription, the commands and their error
        /// subscriptions. Both CloseCommand and Dispose release them all at once.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// Replaced by LoadConfig. SaveConfig changes it and then saves it.
        /// </summary>
        private PluginConfiguration _config;
        private readonly ConfigurationService<PluginConfiguration> _configurationService;
        private readonly IProductGroupService _productGroupService;

        /// <summary>
        /// Its token is passed only to the first run of LoadConfigCommand from the constructor.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new();
        private readonly IDialogService _dialogService;
        private readonly IStickPrinterService _stickPrinterService;
        private readonly IPushWooshService _pushWooshService;
        /// <summary>
        /// The full group tree and the only source of truth for Selected. Shown items are either
        /// these instances (right after a load) or copies built by FilterWithSelection.
        /// </summary>
        private readonly List<ProductGroupCheckboxModel> _originalGroups;
        /// <summary>
        /// Feeds the view. Its items are replaced on every load and search, and the pipeline built
        /// in the constructor sorts and binds them.
        /// </summary>
        private readonly SourceList<ProductGroupCheckboxModel> _productGroupList = new();
        private readonly ReadOnlyObservableCollection<ProductGroupCheckboxModel> _productGroupListBindable;
        private readonly IDeviceService _deviceService;

        public ServeStickerConfiguratorViewModel(
            ILogger logger,
            IOperationService operationService,
            ConfigurationService<PluginConfiguration> configurationService,
            IProductGroupService productGroupService,
            IStickPrinterService stickPrinterService,
            IPushWooshService pushWooshService,
            IDeviceService deviceService,
            IScreen screen,
            IDialogService dialogService,
            IViewManager viewManager)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            _productGroupService = productGroupService;
            this.ViewManager = viewManager;
            _logger = logger;
            _operationService = operationService;
            _dialogService = dialogService;
            _stickPrinterService = stickPrinterService;
            _pushWooshService = pushWooshService;
            _deviceService = deviceService;

            // The tree is read once, so groups added later in the session don't show up until a
            // new view model is made.
            _originalGroups = _productGroupService.GetProductGroups();

            _config = _configurationService.Get();

            WindowActive = true;

            GroupSearchStr = String.Empty;

            // Sorts top-level items by Name. AutoRefresh re-evaluates the pipeline when an item's
            // Selected changes. The bound collection gets a reset instead of single changes once a
            // changeset is larger than 25.
            _productGroupList.Connect()
                .Sort(SortExpressionComparer<ProductGroupCheckboxModel>.Ascending(prodGroup => prodGroup.Name))
                .AutoRefresh(x => x.Selected)
                .Bind(out _productGroupListBindable, 25)
                .ObserveOnDispatcher()
                .DisposeMany()
                .Subscribe()
                .DisposeWith(_disposables);
            
            // WhenAnyValue also emits the current (empty) value, so the list is rebuilt once about
            // 100 ms after construction even if nobody types.
            this
                .WhenAnyValue(x => x.GroupSearchStr)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(
                    search =>
                    {
                        // This must run before Refresh. Refresh throws away the shown copies, so
                        // ticks made since the last rebuild would be lost otherwise. Example: with
                        // search "dr" the user ticks a copy of Drinks, then types "dri". The sync
                        // writes true into the original Drinks, and the new copy starts ticked.
                        SyncSelectedToOriginal(_productGroupList.Items);
                        Refresh(search);
                    })
                .DisposeWith(_disposables);

            // Gates SaveConfigCommand on the three status states.
            CanSaveConfigObservable = 
            this
                .WhenAnyValue(x => x.PrinterStatusState, x => x.ScannerStatusState, x => x.SendStatusState,
                    CanSaveConfig);
            
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig).DisposeWith(_disposables);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable).DisposeWith(_disposables);
            ShowScannerInfoCommand = ReactiveCommand.CreateFromObservable(ShowScannerInfo).DisposeWith(_disposables);
            ShowPrinterInfoCommand = ReactiveCommand.CreateFromObservable(ShowPrinterInfo).DisposeWith(_disposables);
            ShowSendInfoCommand = ReactiveCommand.CreateFromObservable(ShowSendInfo).DisposeWith(_disposables);
            CheckScannerCommand = ReactiveCommand.CreateFromObservable(CheckScanner).DisposeWith(_disposables);
            CheckPrinterCommand = ReactiveCommand.CreateFromObservable(CheckPrinter).DisposeWith(_disposables);
            SendTestMessageCommand = ReactiveCommand.CreateFromObservable(SendTestMessage).DisposeWith(_disposables);
            ProductGroupChangedCommand = ReactiveCommand.CreateFromObservable<ProductGroupCheckboxModel, Unit>(ProductGroupChangedHandle).DisposeWith(_disposables);
            // This read of CloseCommand creates the lazily built instance, so it must stay before
            // any other use that needs its errors logged.
            CloseCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            LoadConfigCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            SaveConfigCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            ShowScannerInfoCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            ShowPrinterInfoCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            ShowSendInfoCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            CheckScannerCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            CheckPrinterCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            SendTestMessageCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            ProductGroupChangedCommand.ThrownExceptions.Subscribe(ErrorLog).DisposeWith(_disposables);
            
            // The port list is read once here. SelectedScanner starts from the saved port, even if
            // that port is not in the list.
            Scanners = _deviceService.GetAccessComPorts();
            SelectedScanner = _config.SerialPortName;
            
            SetStatus(StatusTarget.Scanner, StatusPanelState.NotVerified);
            SetStatus(StatusTarget.Printer, StatusPanelState.NotVerified);
            SetStatus(StatusTarget.Sender, StatusPanelState.NotVerified);
            
            // Loads the saved configuration straight away, so the saved group ticks replace the
            // defaults.
            LoadConfigCommand.Execute().RunAsync(_tokenSource.Token);
        }

        private void ErrorLog(Exception ex)
        {
            _logger.WithoutSentry().Error(ex, "Executing command is failed.");
        }

        private bool CanSaveConfig(StatusPanelState printerState, StatusPanelState scannerState, StatusPanelState sendState)
        {
            return true;
        }

        /// <summary>
        /// Null when the host screen isn't an AppRouterScreen or has no view yet. Both
        /// ProductGroupChangedHandle and SaveConfig call through it.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View?.Dispatcher;

        /// <summary>
        /// Route segment used by the ReactiveUI router to identify this screen.
        /// </summary>
        public string UrlPathSegment { get; } = "ServeStickerConfiguratorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        
        #region ScannerConfig

        [Reactive] public string SelectedScanner { get; set; }

        [Reactive] public IReadOnlyList<string> Scanners { get; set; }
        
        #endregion

        #region ScannerStatus

        [Reactive] public string ScannerStatusMessage { get; set; }

        [Reactive] public StatusPanelState ScannerStatusState { get; set; }
        
        #endregion

        #region PrinterStatus
        
        [Reactive] public string PrinterStatusMessage { get; set; }

        [Reactive] public StatusPanelState PrinterStatusState { get; set; }
        
        #endregion

        #region SenderStatus
        
        [Reactive] public string SendStatusMessage { get; set; }

        [Reactive] public StatusPanelState SendStatusState { get; set; }
        
        #endregion
        
        public ReactiveCommand<Unit, Unit> ShowScannerInfoCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowPrinterInfoCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowSendInfoCommand { get; }
        public ReactiveCommand<Unit, Unit> CheckScannerCommand { get; }
        public ReactiveCommand<Unit, Unit> CheckPrinterCommand { get; }
        public ReactiveCommand<Unit, Unit> SendTestMessageCommand { get; }
        
        #region ProductGroups

        /// <summary>
        /// Free text matched, ignoring case, against group names at any depth. It starts empty,
        /// which matches every group with a non-null name.
        /// </summary>
        [Reactive] public string GroupSearchStr { get; set; }

        /// <summary>
        /// Bound by the view. It holds the sorted shown items from _productGroupList, not
        /// _originalGroups.
        /// </summary>
        public ReadOnlyObservableCollection<ProductGroupCheckboxModel> ProductGroupListBindable => _productGroupListBindable;

        /// <summary>
        /// Takes the clicked item and toggles its Selected flag on the view's dispatcher.
        /// </summary>
        public ReactiveCommand<ProductGroupCheckboxModel, Unit> ProductGroupChangedCommand { get; }

        #endregion
        

        #region Flags
        [Reactive]
        public bool WindowActive { get; set; }
        #endregion

        #region TestPhone
        
        /// <summary>
        /// Phone number used only by SendTestMessageCommand. Blank or whitespace fails the test
        /// before anything is sent.
        /// </summary>
        [Reactive]
        public string TestPhoneNumber { get; set; }

        #endregion

        #region Commands
        private ReactiveCommand<Unit, Unit> _closeCommand;
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// The command is made on the first read and kept, so the view binds the instance whose
        /// errors are logged. It disposes the subscriptions before it closes the view.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand =>
            _closeCommand ??= ReactiveCommand.Create(() =>
            {
                // After this, the list pipeline and the search stop updating, and command errors
                // are no longer logged.
                _disposables?.Dispose();
                (HostScreen as AppRouterScreen)?.View.Close();
            });
        #endregion

        #region CanCommands

        /// <summary>
        /// Built in the constructor from the printer, scanner and send states.
        /// </summary>
        private IObservable<bool> CanSaveConfigObservable { get; }
        #endregion

        #region Methods

        /// <summary>
        /// The push is sent off the view's thread and waited for, so the result reflects whether a
        /// phone number is given and whether the push was sent.
        /// </summary>
        private bool SendMessage(string phoneNumber)
        {
            try
            {
                // A blank number is turned into an exception, so it takes the same logging and
                // status path as a failed send.
                if (string.IsNullOrWhiteSpace(phoneNumber))
                {
                    throw new NullReferenceException("Не указан номер телефона для теста");
                }
                // The send runs on the thread pool and this call blocks until it ends. Any
                // exception from the push service comes out here and is caught below.
                Task.Run(() => _pushWooshService.SendPush(phoneNumber, "Plugin servesticker",
                    "It is testing message")).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Sending command is failed.");
                // SendTestMessage calls SetStatus with Fail right after this, and SetStatus
                // replaces this message with its own text.
                SendStatusMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns whether the device service reports the named port as usable at 115200 baud.
        /// Exceptions from the service are not caught here.
        /// </summary>
        private bool TestScanner(string scannerName)
        {
            return _deviceService.IsPortAvailable(
                scannerName,
                115200);
        }

        private bool TestPrinter()
        {
            try
            {
                // Builds a small printer markup document: a root element with font "f1" and left
                // alignment, an "np" element, then a "split" element holding two lines of test
                // text.
                var testDocument = new Document()
                {
                    Markup = new System.Xml.Linq.XElement("doc",
                        new System.Xml.Linq.XAttribute("font", "f1"),
                        new System.Xml.Linq.XAttribute("align", "left"))
                };
                testDocument.Markup.Add(new System.Xml.Linq.XElement("np"));
                testDocument.Markup.Add(new System.Xml.Linq.XElement("split", "Plugin servesticker,\r\nплагин для работы с этикетками"));
                // Any exception from printing is logged and reported as false, which CheckPrinter
                // shows as Fail.
                _stickPrinterService.Print(null, testDocument);
                return true;

            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Executing command is failed.");
                return false;
            }
        }

        /// <summary>
        /// Returns after only queuing the toggle. The flip itself runs later on the view's
        /// dispatcher, and AutoRefresh then updates the bound list.
        /// </summary>
        private IObservable<Unit> ProductGroupChangedHandle(ProductGroupCheckboxModel value)
        {
            return Observable.Start(
                () =>
                {
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // A null item is ignored. Otherwise ChangeSelected receives the
                            // opposite of the item's current Selected value.
                            value?.ChangeSelected(!value.Selected);
                        }));
                },
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Reloads the configuration, logs the names of all groups known to the operation service,
        /// and rebuilds the ticks from the saved ids.
        /// </summary>
        private IObservable<Unit> LoadConfig()
        {
            return Observable.Start(
                () =>
                {
                    _config = _configurationService.Load();
                    _logger.Information("Все продуктовые группы: {@ProdGroups}",
                        _operationService.GetProductGroups().Select(x => x.Name).ToList());
                    
                    // Repeated ids collapse into one. A null ProductGroups list makes the HashSet
                    // constructor throw, and the command logs the error.
                    var allowed = new HashSet<Guid>(_config.ProductGroups);
                    ApplyAllowedSelections(_originalGroups, allowed);

                    // Fills the list with the original instances, not filtered copies, and ignores
                    // any search text in the box. The next search change replaces them with
                    // copies.
                    _productGroupList.Clear();
                    _productGroupList.AddRange(_originalGroups);
                },
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The work is started on a task but runs synchronously on the view's dispatcher through
        /// Invoke. Saving, the notification and closing the view therefore happen in order on the
        /// UI thread.
        /// </summary>
        private IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(
                    () =>
                    {
                        Dispatcher.Invoke(
                            () =>
                            {
                                SyncSelectedToOriginal(_productGroupList.Items);
                                // An empty search puts every group back in the list. Without this,
                                // ticked groups hidden by the current filter would be left out of
                                // the saved ids.
                                Refresh(string.Empty);
                                _config.SerialPortName = SelectedScanner;

                                // The top-level ticked ids come first. The loop below adds ticked
                                // descendants at any depth. Example: a ticked group A with a
                                // ticked child B and an unticked child C gives [A, B].
                                var res = new List<Guid>(_productGroupList.Items
                                    .Where(x => x.Selected)
                                    .Select(x => x.Id));

                                foreach (var item in _productGroupList.Items)
                                    GetSelectedAllowedProductGroups(item.Children, ref res);

                                _config.ProductGroups = res;
                                
                                // The view is closed only after the save call returns without an
                                // exception. If it throws, the command logs the error and the
                                // screen stays open.
                                _configurationService.Save(_config);

                                _dialogService.ShowNotification(
                                    "НАСТРОЙКА ЗАВЕРШЕНА УСПЕШНО",
                                    "Теперь вы можете использовать возможности печати этикеток",
                                    "ЗАКРЫТЬ");
                                (HostScreen as AppRouterScreen)?.View?.Close();
                            });
                    }),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Tests the selected port and shows Ok or Fail in the scanner status.
        /// </summary>
        private IObservable<Unit> CheckScanner()
        {
            return Observable.Start(
                () =>
                {
                    SetStatus(StatusTarget.Scanner,
                        TestScanner(SelectedScanner) ? StatusPanelState.Ok : StatusPanelState.Fail);
                },
                RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> CheckPrinter()
        {
            return Observable.Start(
                () =>
                {
                    SetStatus(StatusTarget.Printer, TestPrinter() ? StatusPanelState.Ok : StatusPanelState.Fail);
                },
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Sends a test push to TestPhoneNumber and shows Ok or Fail in the sender status.
        /// </summary>
        private IObservable<Unit> SendTestMessage()
        {
            return Observable.Start(
                () =>
                {
                    SetStatus(StatusTarget.Sender,
                    SendMessage(TestPhoneNumber) ? StatusPanelState.Ok : StatusPanelState.Fail);
                },
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Shows a help notification about choosing and checking the scanner port. The printer and
        /// push versions below work the same way.
        /// </summary>
        private IObservable<Unit> ShowScannerInfo()
        {
            return Observable.Start(
                () =>
                {
                    _dialogService.ShowNotification(
                        "ПОРТ СКАНЕРА",
                        "Выберите порт подключения сканера из списка доступных портов и нажмите кнопку “Проверка”, чтобы убедиться в успешности подключения устройства.",
                        "ПОНЯТНО");
                },
                RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> ShowPrinterInfo()
        {
            return Observable.Start(
                () =>
                {
                    _dialogService.ShowNotification(
                        "НАСТРОЙКА ПРИНТЕРА",
                        "Для проверки корректности работы принтера нажмите кнопку “Тестовая печать принтера”. Если печать не выполнилась, убедитесь, что принтер настроен в iikoOffice - при необходимости проверьте или обновите его параметры.",
                        "ПОНЯТНО");
                },
                RxApp.MainThreadScheduler);
        }
        
        private IObservable<Unit> ShowSendInfo()
        {
            return Observable.Start(
                () =>
                {
                    _dialogService.ShowNotification(
                        "НАСТРОЙКА ОТПРАВКИ ПУШ-СООБЩЕНИЙ",
                        "Для проверки корректности отправки PUSH-сообщений введите номер телефона для тестовой отправки и нажмите кнопку “Отправить”. Если уведомление не было доставлено - обратитесь в техническую поддержку.",
                        "ПОНЯТНО");
                },
                RxApp.MainThreadScheduler);
        }

        private enum StatusTarget
        {
            Scanner,
            Printer,
            Sender
        }

        /// <summary>
        /// Sets the state and its matching text for one target together. A state outside the three
        /// handled ones gets an empty message, and a target outside the enum changes nothing.
        /// </summary>
        private void SetStatus(StatusTarget target, StatusPanelState state)
        {
            var message = state switch
            {
                StatusPanelState.NotVerified => "ПРОВЕРКА НЕ ВЫПОЛНЕНА",
                StatusPanelState.Ok => "УСПЕШНО",
                StatusPanelState.Fail => "ОШИБКА",
                _ => ""
            };
            
            switch (target)
            {
                case StatusTarget.Scanner:
                    ScannerStatusState = state;
                    ScannerStatusMessage = message;
                    break;
                case StatusTarget.Printer:
                    PrinterStatusState = state;
                    PrinterStatusMessage = message;
                    break;
                case StatusTarget.Sender:
                    SendStatusState = state;
                    SendStatusMessage = message;
                    break;
            }
        }
        

        private void Refresh(string searchStr)
        {
            // Clearing and adding inside one Edit sends a single changeset, so the view sees one
            // update instead of an empty list first.
            _productGroupList.Edit(list =>
            {
                list.Clear();

                // Top-level groups with no match anywhere in their subtree are dropped. The rest
                // are rebuilt as fresh copies, so the original tree is never trimmed.
                var filtered = _originalGroups
                    .Select(g => FilterWithSelection(g, searchStr))
                    .Where(x => x != null).ToList();
                
                list.AddRange(filtered);
            });
        }

        /// <summary>
        /// Returns a copy of the group with only the matching branches of its subtree, or null when
        /// neither the group nor any descendant matches. Example: search "tea" on Drinks with
        /// children Tea and Coffee gives a Drinks copy with only Tea as a child. Drinks is kept
        /// because a descendant matched.
        /// </summary>
        private ProductGroupCheckboxModel? FilterWithSelection(ProductGroupCheckboxModel original, string searchStr)
        {
            // A null Name gives a null comparison result, which counts as no match. An empty
            // search matches every non-null name because IndexOf returns 0.
            bool matches = original.Name?.IndexOf(searchStr, StringComparison.OrdinalIgnoreCase) >= 0;

            var filteredChildren = original.Children?
                .Select(child => FilterWithSelection(child, searchStr))
                .Where(child => child != null)
                .ToList()
                ?? new List<ProductGroupCheckboxModel>();

            if (matches || filteredChildren.Any())
            {
                return new ProductGroupCheckboxModel
                {
                    Id = original.Id,
                    Name = original.Name,
                    ParentId = original.ParentId,
                    Selected = original.Selected,
                    Children = new ObservableCollection<ProductGroupCheckboxModel>(filteredChildren)
                };
            }

            return null;
        }

        
        /// <summary>
        /// Copies Selected from each shown item, at every depth, onto the original with the same
        /// Id. Items with no matching original are skipped. When the shown items are the originals
        /// themselves, this writes each value back unchanged.
        /// </summary>
        private void SyncSelectedToOriginal(IEnumerable<ProductGroupCheckboxModel> list)
        {
            foreach (var item in list)
            {
                var original = FindInOriginal(item.Id);
                if (original != null)
                    original.Selected = item.Selected;

                if (item.Children != null)
                    SyncSelectedToOriginal(item.Children);
            }
        }
        
        /// <summary>
        /// Searches the whole tree in depth-first pre-order for each call and returns the first
        /// node with that Id, or null.
        /// </summary>
        ProductGroupCheckboxModel? FindInOriginal(Guid id)
            => Flatten(_originalGroups).FirstOrDefault(x => x.Id == id);

        /// <summary>
        /// Lazily yields each node before its descendants, depth first. A null Children collection
        /// ends that branch.
        /// </summary>
        IEnumerable<ProductGroupCheckboxModel> Flatten(IEnumerable<ProductGroupCheckboxModel> items)
        {
            foreach (var item in items)
            {
                yield return item;
                if (item.Children != null)
                    foreach (var child in Flatten(item.Children))
                        yield return child;
            }
        }

        /// <summary>
        /// Sets every node at every depth, so groups missing from the saved ids are explicitly
        /// unticked rather than left as they were.
        /// </summary>
        void ApplyAllowedSelections(
            IEnumerable<ProductGroupCheckboxModel> groups,
            HashSet<Guid> allowedIds)
        {
            foreach (var item in groups)
            {
                item.Selected = allowedIds.Contains(item.Id);
                
                if (item.Children != null && item.Children.Count > 0)
                    ApplyAllowedSelections(item.Children, allowedIds);
            }
        }

        /// <summary>
        /// Adds the id of each ticked node in the subtree to the list, parents before their
        /// children. A null collection adds nothing.
        /// </summary>
        void GetSelectedAllowedProductGroups(ObservableCollection<ProductGroupCheckboxModel> groups,
            ref List<Guid> allowedCategories)
        {
            if (groups == null)
                return;

            foreach (var item in groups)
            {
                if (item.Selected)
                    allowedCategories.Add(item.Id);

                GetSelectedAllowedProductGroups(item.Children, ref allowedCategories);
            }
        }
        
        #endregion

        #region IDisposable

        /// <summary>
        /// Releases the same subscriptions as CloseCommand but leaves the view open.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
        }

        #endregion
    }
}
