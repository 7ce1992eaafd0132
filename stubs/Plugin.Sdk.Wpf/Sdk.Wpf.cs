// Stand-in for the maker's WPF plugin SDK (Plugin.Sdk.Wpf, not published): only the members the plugin calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Autofac.Core;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        /// <summary>The plugin's container, built by the plugin's start.</summary>
        public static IContainer Container { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        None,
        ToMainWindow,
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        public static Rect GetPrimaryScreen() =>
            new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        public const string AdminPermission = "ADMIN";

        /// <summary>Asks for a PIN; true only when the host knows it as a user allowed to administer.</summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowKeypad("PIN администратора");
            if (string.IsNullOrEmpty(pin))
                return false;
            var operations = PluginContext.Container.Resolve<IOperationService>();
            try
            {
                return operations.CheckPermission(operations.AuthenticateByPin(pin), AdminPermission);
            }
            catch (EntityNotFoundException)
            {
                return false;
            }
        }
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(Enums.ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters);
        void ShowNotification(string title, string text, string buttonText);
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The screen of a dialog: its window and its router.</summary>
    public class AppRouterScreen : IScreen
    {
        public RoutingState Router { get; } = new RoutingState();
        private object _view; // not a Window field, so that the screen loads where WPF is missing

        public Window View
        {
            get => (Window)_view;
            set => _view = value;
        }
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public abstract class ResourceService
    {
        private ResourceDictionary _theme;

        protected abstract bool IsDarkTheme { get; }

        public void Load()
        {
            _theme = new ResourceDictionary
            {
                [SystemColors.WindowBrushKey] = IsDarkTheme ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White,
                [SystemColors.WindowTextBrushKey] = IsDarkTheme ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black,
            };
        }

        public void SetTheme(ResourceDictionary resources) => resources.MergedDictionaries.Add(_theme);
    }

    public sealed class DialogService : Interfaces.IDialogService
    {
        public void ShowDialog<TViewModel>(Enums.ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters)
        {
            ReactiveUiWpf.Register();
            var window = new Window
            {
                WindowStyle = WindowStyle.None, Left = screen.Left, Top = screen.Top, Width = screen.Width, Height = screen.Height,
                Owner = attachingType == Enums.ProcessAttachingType.ToMainWindow ? Application.Current?.MainWindow : null,
            };
            var router = new ViewModels.AppRouterScreen { View = window };
            var viewModel = PluginContext.Container.Resolve<TViewModel>(
                parameters.Append(new TypedParameter(typeof(IScreen), router)));
            var view = ViewLocator.Current.ResolveView(viewModel);
            view.ViewModel = viewModel;
            window.Content = view;
            window.ShowDialog();
        }

        public void ShowNotification(string title, string text, string buttonText)
        {
            var button = new Button { Content = buttonText, IsDefault = true };
            var window = new Window
            {
                Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new StackPanel { Children = { new TextBlock { Text = title }, new TextBlock { Text = text }, button } },
            };
            button.Click += (_, _) => window.Close();
            window.ShowDialog();
        }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public class TouchInputWithDescription : TextBox
    {
        public IViewManager ViewManager { get; set; }
    }

    public class WaitBorder : Border
    {
    }
}

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>Given as the hint of a bool to Visibility binding: what true and false become.</summary>
    public abstract class VisibilityConverter : IBindingTypeConverter
    {
        private readonly Visibility _whenTrue;
        private readonly Visibility _whenFalse;

        protected VisibilityConverter(Visibility whenTrue, Visibility whenFalse)
        {
            _whenTrue = whenTrue;
            _whenFalse = whenFalse;
        }

        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var converter = conversionHint as VisibilityConverter ?? this;
            result = (bool)from ? converter._whenTrue : converter._whenFalse;
            return true;
        }
    }

    public sealed class TrueToVisibleConverter : VisibilityConverter
    {
        public TrueToVisibleConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }

    public sealed class TrueToHiddenConverter : VisibilityConverter
    {
        public TrueToHiddenConverter() : base(Visibility.Hidden, Visibility.Visible) { }
    }
}
