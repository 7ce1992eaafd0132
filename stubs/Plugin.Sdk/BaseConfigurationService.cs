// Stand-in for the maker's plugin SDK (Plugin.Sdk, not published): a config kept as XML in the host's configs directory.
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    public abstract class BaseConfigurationService<T> where T : class
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }
        protected abstract T GetDefaultConfig();

        private string PathOf(string fileName) => Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);

        /// <summary>Reads the config file, else the base config file, else gives the default config.</summary>
        public virtual T Load()
        {
            var path = new[] { PathOf(ConfigFileName), PathOf(BaseConfigFileName) }.FirstOrDefault(File.Exists);
            if (path == null)
                return GetDefaultConfig();
            _logger.Information("Loading the config {Path}", path);
            using var stream = File.OpenRead(path);
            return (T)Serializer.Deserialize(stream);
        }

        public virtual void Save(T config)
        {
            using (var stream = File.Create(PathOf(ConfigFileName)))
                Serializer.Serialize(stream, config);
            _appCache.Add(typeof(T).FullName, config);
        }

        /// <summary>The config, loaded once and refreshed by Save.</summary>
        public T Get() => _appCache.GetOrAdd(typeof(T).FullName, Load);
    }
}
