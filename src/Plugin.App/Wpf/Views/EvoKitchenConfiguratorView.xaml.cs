/*
 * Code-behind for a ReactiveUI view that connects text boxes, check boxes, buttons, a list and a
 * waiting panel to an EvoKitchenConfiguratorViewModel. The constructor loads the XAML, registers
 * Binds to run on activation, and applies a theme to the control's resources. Binds ties every
 * binding's lifetime to the activation's CompositeDisposable, so all of them are released together
 * on deactivation. When the control loads, the view model's load command is started, and the
 * ViewModel dependency property carries the view model that the bindings observe.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class EvoKitchenConfiguratorView : UserControl, IViewFor<EvoKitchenConfiguratorViewModel>
    {
        public EvoKitchenConfiguratorView()
        {
            InitializeComponent();
            // Binds runs on each activation rather than once, so the bindings follow the current
            // activation cycle.
            this.WhenActivated(Binds);
            // If Locator.Current is null or no ResourceService is registered, the null-conditional
            // calls skip theming and the control keeps its XAML resources.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        private void Binds(CompositeDisposable disposable)
        {
            this.Bind(ViewModel, vm => vm.Server, v => v.ServerInput.Text)
                .DisposeWith(disposable);

            // Five command IsExecuting streams each write WaitingPanel.Visibility independently,
            // so the panel's state is whatever value any of them emitted most recently.
            this.WhenAnyObservable(x => x.ViewModel.UpdateStatusCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, new TrueToVisibleConverter())
                .DisposeWith(disposable);

            this.WhenAnyObservable(x => x.ViewModel.StartStopTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            
            this.WhenAnyObservable(x => x.ViewModel.CancelStopTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            
            this.WhenAnyObservable(x => x.ViewModel.StartBoostTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            
            this.WhenAnyObservable(x => x.ViewModel.CancelBoostTimeCommand.IsExecuting)
                .BindTo(this, x => x.WaitingPanel.Visibility, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
                .DisposeWith(disposable);
            
            // This binding targets the whole control's Visibility rather than a child element,
            // passing SaveConfigCommand's running state through TrueToHiddenConverter.
            this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, new TrueToHiddenConverter())
                .DisposeWith(disposable);

            this.Bind(ViewModel, x => x.StopHours, x => x.StopTimeInput.Text)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.IsStopped, x => x.IsStoppedCheckBox.IsChecked)
                .DisposeWith(disposable);
            
            // The check box caption switches between two fixed texts depending on IsStopped, and
            // each is uppercased with the current culture before display.
            this.OneWayBind(ViewModel, x => x.IsStopped, x => x.IsStoppedCheckBox.ContentStringFormat,
                    x => !x ? "Поставить точку на стоп".ToUpper() : "Снять точку со стопа".ToUpper())
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.BoostHours, x => x.BoostTimeInput.Text)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.BoostRatio, x => x.BoostRatioInput.Text)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.IsBoosted, x => x.IsBoostedCheckBox.IsChecked)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.IsBoosted, x => x.IsBoostedCheckBox.ContentStringFormat,
                    x => !x ? "Поставить точку на буст".ToUpper() : "Снять точку с буста".ToUpper())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                .DisposeWith(disposable);

            // This is one-way: the list shows the view model's collection, and the view never
            // writes back to it.
            this.OneWayBind(ViewModel, x => x.SourceForCookingList, x => x.SourceForCookingList.ItemsSource)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, x => x.AddSourceCommand, x => x.AddSourceForCookingButton)
                .DisposeWith(disposable);

            this.Bind(ViewModel, x => x.AutomaticCookingEnabled, x => x.AutomaticCookingCheckBox.IsChecked)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.SourceForCooking, x => x.SourceForCookingInput.Text)
                .DisposeWith(disposable);
            
            // Collapsed rather than Hidden is used, so the source-for-cooking section takes no
            // layout space while automatic cooking is off.
            this.OneWayBind(ViewModel, x => x.AutomaticCookingEnabled, x => x.SourceForCookingBorder.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);
            
            // All five input controls receive the same ViewManager from the view model through
            // separate two-way bindings.
            this.Bind(ViewModel, x => x.ViewManager, x => x.ServerInput.ViewManager)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.ViewManager, x => x.StopTimeInput.ViewManager)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.ViewManager, x => x.BoostTimeInput.ViewManager)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.ViewManager, x => x.BoostRatioInput.ViewManager)
                .DisposeWith(disposable);
            
            this.Bind(ViewModel, x => x.ViewManager, x => x.SourceForCookingInput.ViewManager)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// ViewModel must already be set when the control loads, otherwise dereferencing
        /// LoadConfigCommand throws.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // RunAsync starts the command without awaiting it and with no way to cancel, so
            // loading runs in the background while the handler returns immediately.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }

        /// <summary>
        /// Registering ViewModel as a dependency property allows it to be set through WPF binding
        /// and gives it change notification for the WhenAny observations in Binds.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(EvoKitchenConfiguratorViewModel),
            typeof(EvoKitchenConfiguratorView));

        public EvoKitchenConfiguratorViewModel ViewModel
        {
            get => (EvoKitchenConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Passing a non-null object of another type fails the cast with InvalidCastException,
            // while null is stored as is.
            set => ViewModel = (EvoKitchenConfiguratorViewModel)value;
        }
    }
}
