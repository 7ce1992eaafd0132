/*
 * Listens for cafe session opening and closing notifications and, on either one, pushes
 * nomenclature items and categories to the kitchen service. Both handlers share SendNomenclature,
 * which checks settings first and hands the work to background tasks. Dispose releases the
 * subscriptions made in the constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Autofac;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models.Response;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.EventHandlers;

[Precreation]
public sealed class CafeSessionEventsHandler : IEventsHandler
{
    private readonly IDisposable _subscription;
    private readonly INotificationService _notificationService;
    private readonly Serilog.ILogger _logger;
    private readonly INomenclatureService _nomenclatureService;

    public CafeSessionEventsHandler(
        INotificationService notificationService,
        INomenclatureService nomenclatureService,
        Serilog.ILogger logger)
    {
        _notificationService = notificationService;
        _nomenclatureService = nomenclatureService;
        _logger = logger;
        // Both subscriptions are bundled so that Dispose releases them together, and they are
        // active as soon as the object is constructed.
        _subscription = new CompositeDisposable
        {
            _notificationService.CafeSessionOpening.Subscribe(OnCafeSessionOpening),
            _notificationService.CafeSessionClosing.Subscribe(OnCafeSessionClosing),
        };
    }
    /// <summary>
    /// Resolved from the plugin container on every access rather than held in a field.
    /// </summary>
    public ISettingsClient SettingsClient => PluginContext.Container.Resolve<ISettingsClient>();

    public void Dispose()
    {
        _subscription.Dispose();
        GC.SuppressFinalize(this);
    }

    private void OnCafeSessionOpening((IReceiptPrinter, IViewManager) obj)
    {
        // Exceptions are logged and not rethrown, so a failure here does not reach the
        // notification source.
        try
        {
            _logger.Information("Cafe Session opening");

            SendNomenclature();
        }
        catch (Exception e)
        {
            _logger.Error(e, "An error occurred while processing the shift open event: {ErrorMessage}",
                e.Message);
        }
    }

    private void SendNomenclature()
    {
        var settings = SettingsClient.GetSettings().Data;
        // Sending is skipped when there is no settings data or when either UpdateMenuEnabled or
        // UpdateOrdersEnabled is false.
        if (settings == null) return;
        if (settings.UpdateMenuEnabled is false) return;
        if (settings.UpdateOrdersEnabled is false) return;
        // Items and categories go out on separate tasks that are not awaited, so the two sends can
        // run in parallel and the caller's try/catch covers only starting them.
        Task.Run(() => { _nomenclatureService.TrySendItems(); });
        Task.Run(() => { _nomenclatureService.TrySendCategories(); });
    }

    private void OnCafeSessionClosing((IReceiptPrinter, IViewManager) obj)
    {
        try
        {
            _logger.Information("Cafe Session closing");
            
            SendNomenclature();
        }
        catch (Exception e)
        {
            _logger.Error(e, "An error occurred while handling the shift close event: {ErrorMessage}",
                e.Message);
        }
    }
}
