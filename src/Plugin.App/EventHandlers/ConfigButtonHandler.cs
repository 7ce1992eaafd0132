/*
 * Adds an entry to the plugins menu when the handler is constructed. When a user with admin
 * permission clicks it, the configurator dialog opens. Dispose releases the handle that
 * AddButtonToPluginsMenu returned, which is kept in a composite disposable.
 */
using System;
using System.Reactive.Disposables;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Resto.Front.Api;

namespace Plugin.App.EventHandlers;

[Precreation]
public sealed class ConfigButtonHandler : IEventsHandler
{
    private readonly IDisposable _subscription;
    private readonly IOperationService _operations;
    private readonly Serilog.ILogger _logger;
    private readonly IDialogService _dialogService;

    public ConfigButtonHandler(
        IOperationService operations,
        Serilog.ILogger logger,
        IDialogService dialogService)
    {
        _operations = operations;
        _logger = logger;
        _dialogService = dialogService;

        _subscription = new CompositeDisposable
        {
            _operations.AddButtonToPluginsMenu("Конфигурация Braleria Kitchen", OpenConfigurator),
        };
    }

    private void OpenConfigurator((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) arg)
    {
        // Without admin permission the click does nothing, and the check uses the view manager
        // that comes with the click.
        if (arg.Item1.CheckAdminPermission())
        {
            try
            {
                // The dialog is attached to the main window on the primary screen, and the click's
                // view manager reaches the view model under the parameter name viewManager.
                _dialogService.ShowDialog<EvoKitchenConfiguratorViewModel>(
                    ProcessAttachingType.ToMainWindow, ScreenHelper.GetPrimaryScreen(),
                    new Autofac.NamedParameter("viewManager", arg.Item1));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
        GC.SuppressFinalize(this);
    }
}
