// Stand-in for what ReactiveUI.WPF (not served) registers: the dispatcher as main thread scheduler, view activation,
// dependency property changes, bool to Visibility.
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf
{
    internal static class ReactiveUiWpf
    {
        private static bool _registered;

        public static void Register()
        {
            if (_registered)
                return;
            _registered = true;
            RxApp.MainThreadScheduler = DispatcherScheduler.Current;
            Locator.CurrentMutable.RegisterConstant(new ActivationFetcher(), typeof(IActivationForViewFetcher));
            Locator.CurrentMutable.RegisterConstant(new DependencyPropertyChanges(), typeof(ICreatesObservableForProperty));
            Locator.CurrentMutable.RegisterConstant(new Converters.TrueToVisibleConverter(), typeof(IBindingTypeConverter));
        }

        private sealed class ActivationFetcher : IActivationForViewFetcher
        {
            public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

            /// <summary>
            /// Activation here follows only Loaded (true) and Unloaded (false); ReactiveUI's own
            /// WPF fetcher also listens to hit-test visibility changes.
            /// </summary>
            public IObservable<bool> GetActivationForView(IActivatableView view)
            {
                var element = (FrameworkElement)view;
                return Observable.Merge(
                    Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true),
                    Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false));
            }
        }

        private sealed class DependencyPropertyChanges : ICreatesObservableForProperty
        {
            private static DependencyPropertyDescriptor Descriptor(Type type, string propertyName) =>
                typeof(DependencyObject).IsAssignableFrom(type) ? DependencyPropertyDescriptor.FromName(propertyName, type, type) : null;

            public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
                !beforeChanged && Descriptor(type, propertyName) != null ? 6 : 0;

            public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, System.Linq.Expressions.Expression expression,
                string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
            {
                var descriptor = Descriptor(sender.GetType(), propertyName);
                return Observable.Create<IObservedChange<object, object>>(observer =>
                {
                    EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                    descriptor.AddValueChanged(sender, handler);
                    return () => descriptor.RemoveValueChanged(sender, handler);
                });
            }
        }
    }
}
