/*
 * Backs the plugin's configuration screen. It loads and saves the server address, the
 * automatic-cooking switch and the list of order sources for cooking. It also lets the operator
 * stop or boost the point for a number of hours through the control service. Each action is
 * wrapped in a reactive command, and the command's exceptions are logged. Flipping IsStopped or
 * IsBoosted fires the matching start or cancel command, but only while IsUpdatingFromServer is
 * false. This keeps values written by a status refresh from being sent back as new requests. Every
 * stop or boost action ends with a status refresh, which sets that flag, rewrites the fields from
 * the server and clears it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using DynamicData.Binding;
using Plugin.App.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels
{
    public class EvoKitchenConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly CompositeDisposable _disposables;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<EvoKitchenConfig> _configurationService;
        private readonly IControlService _controlService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Holds the configuration read by LoadConfig. SaveConfig builds a fresh object from the
        /// screen fields instead of editing this one.
        /// </summary>
        private EvoKitchenConfig _config;

        public IObservable<bool> CanSaveConfigObservable { get; }

        public EvoKitchenConfiguratorViewModel(
            ILogger logger,
            IOperationService operationService,
            BaseConfigurationService<EvoKitchenConfig> configurationService,
            IScreen screen,
            IControlService controlService,
            IDialogService dialogService,
            IViewManager viewManager)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _logger = logger;
            _operationService = operationService;
            _controlService = controlService;
            _dialogService = dialogService;

            // Save stays disabled until Server holds a non-empty string.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.Server, (server) => CanSaveConfig(server));

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);
            UpdateStatusCommand = ReactiveCommand.CreateFromObservable(UpdateStatus);
            StartStopTimeCommand = ReactiveCommand.CreateFromObservable(StartStopTime);
            CancelStopTimeCommand = ReactiveCommand.CreateFromObservable(CancelStopTime);
            StartBoostTimeCommand = ReactiveCommand.CreateFromObservable(StartBoostTime);
            CancelBoostTimeCommand = ReactiveCommand.CreateFromObservable(CancelBoostTime);

            _disposables = new CompositeDisposable();

            LoadConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            SaveConfigCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            StartStopTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            CancelStopTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            StartBoostTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            CancelBoostTimeCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, ex.Message);
            }).DisposeWith(_disposables);

            // A failed refresh also clears the flag. Without this, the stop and boost toggles
            // would stay ignored after any refresh error.
            UpdateStatusCommand.ThrownExceptions.Subscribe(ex =>
            {
                _logger.Error(ex, "При обновлении статуса произошла непредвиденная ошибка: {ErrorMessage}", ex.Message);
                IsUpdatingFromServer = false;
            }).DisposeWith(_disposables);

            // Removes the first entry equal to the given string.
            RemoveSourceCommand = ReactiveCommand.Create<string>((item) => { SourceForCookingList.Remove(item); });
            // Add is enabled only while the input text is not blank or whitespace.
            AddSourceCommand = ReactiveCommand.CreateFromObservable(AddSource, this.WhenAnyValue(x => x.SourceForCooking).Select(x => !String.IsNullOrWhiteSpace(x))).DisposeWith(_disposables);

            // The toggle subscriptions below emit their current value at once. Setting this flag
            // first makes those initial emissions do nothing. The flag is only cleared when a
            // status refresh finishes or fails. If LoadConfig finds no token, no refresh runs and
            // the toggles stay inert.
            IsUpdatingFromServer = true;

            // Checking the stop toggle starts a pause of StopHours, and unchecking it resumes. The
            // command is started without waiting for it.
            this.WhenValueChanged(x => x.IsStopped, true).Subscribe(stopped =>
            {
                if (!IsUpdatingFromServer)
                {
                    if (stopped)
                    {
                        StartStopTimeCommand.Execute().RunAsync(CancellationToken.None);
                    }
                    else
                    {
                        CancelStopTimeCommand.Execute().RunAsync(CancellationToken.None);
                    }
                }
            });

            // Same pattern for boost: checking starts a boost with BoostHours and BoostRatio, and
            // unchecking cancels it.
            this.WhenValueChanged(x => x.IsBoosted, true).Subscribe(boosted =>
            {
                if (!IsUpdatingFromServer)
                {
                    if (boosted)
                    {
                        StartBoostTimeCommand.Execute().RunAsync(CancellationToken.None);
                    }
                    else
                    {
                        CancelBoostTimeCommand.Execute().RunAsync(CancellationToken.None);
                    }
                }
            });
        }

        [Reactive] public string Server { get; set; }

        [Reactive] public int StopHours { get; set; }

        [Reactive] public bool IsStopped { get; set; }

        [Reactive] public int BoostHours { get; set; }

        [Reactive] public float BoostRatio { get; set; }

        [Reactive] public bool IsBoosted { get; set; }

        [Reactive] public bool IsConfigurated { get; set; }

        [Reactive] public string StopTime { get; set; }

        [Reactive] public string BoostTime { get; set; }

        [Reactive] public bool IsWaiting { get; set; }

        [Reactive] public bool AutomaticCookingEnabled { get; set; }

        [Reactive] public string SourceForCooking { get; set; }

        [Reactive] public ObservableCollection<string> SourceForCookingList { get; set; }

        [Reactive] public bool IsUpdatingFromServer { get; set; }

        /// <summary>
        /// Both this and CloseCommand assume the host screen is an AppRouterScreen. The cast throws
        /// otherwise.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;
        public string UrlPathSegment => "EvoKitchenConfiguratorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public ReactiveCommand<Unit, Unit> UpdateStatusCommand { get; }
        public ReactiveCommand<Unit, Unit> StartStopTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelStopTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> StartBoostTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelBoostTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(((AppRouterScreen)HostScreen).View.Close);
        public ReactiveCommand<string, Unit> RemoveSourceCommand { get; }
        public ReactiveCommand<Unit, Unit> AddSourceCommand { get; }

        /// <summary>
        /// Hours are sent as minutes, so StopHours 2 becomes SetPause(120). This variant runs its
        /// work on the main-thread scheduler. It then refreshes status so the fields show what the
        /// server accepted.
        /// </summary>
        public IObservable<Unit> StartStopTime()
        {
            return Observable.Start(() =>
            {
                _logger.Information("Stop setting worked");
                _controlService.SetPause(StopHours * 60);
                UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The control call runs in a Task.Factory.StartNew task, off the UI thread. For example,
        /// BoostHours 3 with BoostRatio 1.5 sends SetBoost(180, 1.5), then a status refresh
        /// follows.
        /// </summary>
        public IObservable<Unit> StartBoostTime()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _logger.Information("Boost setting worked");
                _controlService.SetBoost(BoostHours * 60, BoostRatio);
                UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Resumes the point on a separate task, then refreshes status.
        /// </summary>
        public IObservable<Unit> CancelStopTime()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _logger.Information("Resume setting worked");
                _controlService.SetResume();
                UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Ends the boost on a separate task, then refreshes status.
        /// </summary>
        public IObservable<Unit> CancelBoostTime()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _logger.Information("UnBoost setting worked");
                _controlService.SetUnBoost();
                UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// These resets pass through the toggle handlers. They stay silent only while
        /// IsUpdatingFromServer is true, as it is on first load. If the flag is false, they would
        /// send resume or unboost requests.
        /// </summary>
        public IObservable<Unit> LoadConfig()
        {
            return Observable.Start(() =>
            {
                _config = _configurationService.Load();

                Server = _config.Server;

                IsStopped = false;
                IsBoosted = false;

                IsConfigurated = false;

                // Null is read as enabled, matching the worker's check.
                AutomaticCookingEnabled = _config.AutomaticCookingEnabled ?? true;

                // Replaces the list object instead of clearing it. A null source list makes the
                // ObservableCollection constructor throw, and that is logged by the load command.
                SourceForCookingList = new ObservableCollection<string>(_config.SourcesForCooking);

                // A token is written only by a successful SaveConfig, so status is fetched only
                // for a point that was activated before.
                if (!string.IsNullOrEmpty(_config.Token))
                {
                    UpdateStatusCommand.Execute().RunAsync(CancellationToken.None);
                }
            }, RxApp.MainThreadScheduler);
        }

        internal bool CanSaveConfig(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the candidate configuration, using the host terminal group's Id as the token. It
        /// then checks the server with a control client resolved for that configuration. The
        /// configuration is persisted only if the status call returns 200 OK. The dialogs go
        /// through Dispatcher because this body runs on a separate task.
        /// </summary>
        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var config = new EvoKitchenConfig()
                {
                    Server = Server,
                    Token = _operationService.GetHostTerminalsGroup().Id.ToString(),
                    AutomaticCookingEnabled = AutomaticCookingEnabled,
                    SourcesForCooking = SourceForCookingList.ToList()
                };

                try
                {
                    var controlClient = PluginContext.Container.Resolve<IControlClient>(new NamedParameter("evoKitchenConfig", config));
                    var response = controlClient.GetStatus();

                    // On any other status code nothing is saved and the window stays open.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        _configurationService.Save(config);
                        IsConfigurated = true;
                        Dispatcher.Invoke(() =>
                        {
                            _dialogService.ShowNotification("ПЛАГИН УСПЕШНО АКТИВИРОВАН", "", "ХОРОШО");
                            ((AppRouterScreen)HostScreen).View.Close();
                        });
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            _dialogService.ShowNotification("ОШИБКА", $"Не удалось отправить данные, проверьте подключение к интернету.", "НАЗАД");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        _dialogService.ShowNotification("ОШИБКА", $"Проверьте корректность введенных данных. Ошибка: {ex.Message}", "Назад");
                    });
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The flag is raised through the dispatcher as soon as the command is executed. This
        /// happens before the observable is subscribed, so toggle writes during the refresh are
        /// already ignored.
        /// </summary>
        private IObservable<Unit> UpdateStatus()
        {
            Dispatcher.Invoke(() => IsUpdatingFromServer = true);

            return Observable.Start(() =>
            {
                var (status, minutes, ratio) = _controlService.GetStatus();

                switch (status)
                {
                    case Enums.PointStatus.Normal:
                        IsStopped = false;
                        IsBoosted = false;
                        StopHours = 0;
                        BoostHours = 0;
                        BoostRatio = 0;
                        break;
                    case Enums.PointStatus.Boosted:
                        StopHours = 0;
                        // Remaining minutes are rounded up to whole hours. For example, 90 gives
                        // ceil(1.5) = 2, 61 gives 2 and 0 gives 0.
                        BoostHours = (int)Math.Ceiling(minutes / 60d);
                        BoostRatio = ratio;
                        IsBoosted = true;
                        IsStopped = false;
                        break;
                    case Enums.PointStatus.Stopped:
                        BoostHours = 0;
                        StopHours = (int)Math.Ceiling(minutes / 60d);
                        IsBoosted = false;
                        IsStopped = true;
                        BoostRatio = 0;
                        break;
                    // An unrecognised status resets everything and also marks the point as not
                    // configured.
                    default:
                        IsStopped = false;
                        IsBoosted = false;
                        StopHours = 0;
                        BoostHours = 0;
                        BoostRatio = 0;
                        IsConfigurated = false;
                        break;
                }

                // Cleared last, after every toggle write above, so none of those writes sends a
                // request.
                IsUpdatingFromServer = false;
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The duplicate check is exact and case-sensitive, unlike the worker's case-insensitive
        /// matching. So "Web" and "web" can both be stored. Clearing the input afterwards disables
        /// Add again.
        /// </summary>
        public IObservable<Unit> AddSource()
        {
            return Observable.Start(() =>
            {
                if(!SourceForCookingList.Any(item => item == SourceForCooking))
                {
                    SourceForCookingList.Add(SourceForCooking);
                }
                SourceForCooking = string.Empty;
            }, RxApp.MainThreadScheduler);
        }
    }
}
