/*
 * Loads and saves the kitchen configuration through the base configuration service, which uses a
 * base XML file and a working XML file. Load fills in a missing cooking flag, token or list of
 * cooking sources with defaults and saves after each one, so a new config is completed the first
 * time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using Clients.EvoKitchen.Models;
using LazyCache;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.Configs;

public sealed class EvoKitchenConfigurationService : BaseConfigurationService<EvoKitchenConfig>
{
    private readonly IOperationService _operationService;

    public EvoKitchenConfigurationService(
        IPluginIntegrationService integrationService,
        IOperationService operationService,
        IAppCache appCache,
        ILogger logger)
        : base(integrationService, appCache, logger)
    {
        _operationService = operationService;
    }

    protected override string BaseConfigFileName => "base.evo_kitchen_config.xml";
    protected override string ConfigFileName => "evo_kitchen_config.xml";
    
    public override EvoKitchenConfig Load()
    {
        var config = base.Load();
        if (config.AutomaticCookingEnabled == null)
        {
            config.AutomaticCookingEnabled = true;
            Save(config);
        }

        // The token defaults to the host terminals group id as text.
        if (config.Token == null)
        {
            config.Token = _operationService.GetHostTerminalsGroup().Id.ToString();
            Save(config);
        }
        
        // A null or empty source list is replaced by the four default sources.
        if (config.SourcesForCooking == null || config.SourcesForCooking.Any() is false)
        {
            config.SourcesForCooking = new List<string>()
            {
                "EVO",
                "EVO WEB",
                "EVO IOS",
                "EVO ANDROID",
            };
            Save(config);
        }

        return config;
    }

    /// <summary>
    /// Runs Load, including its defaulting and saving, then reports whether a token is set.
    /// </summary>
    public bool IsConfigurated()
    {
        var config = Load();
        return config.Token != null;
    }

    /// <summary>
    /// The cooking flag and the sources are left null so that the defaulting in Load supplies and
    /// saves them.
    /// </summary>
    protected override EvoKitchenConfig GetDefaultConfig() =>
        new()
        {
            Server = "https://kitchen.example/",
            Token = _operationService.GetHostTerminalsGroup().Id.ToString(),
            AutomaticCookingEnabled = null,
            SourcesForCooking = null
        };
}
