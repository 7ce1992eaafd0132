/*
 * Supplies fixed values to the plugin SDK: the license module id, release version and type, a user
 * PIN, the error-reporting and log endpoints, and the project name.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 61040018;
        public int PluginLicenseModuleId => PluginLicense;
        /// <summary>
        /// As a const, this value is compiled into ReleaseVersion.
        /// </summary>
        public const string Version = "0.6.19";
        public string IikoUserPin => "PLACEHOLDER_USER_PIN";
        public string ReleaseVersion => Version;
        public string SentryDsn => "https://PLACEHOLDER_SENTRY_KEY@sentry.example/78";
        public string ElkUrl => "https://logs.example";
        public string ProjectName => "iiko-braleria-kitchen";
        public string ReleaseType => "market";
    }
}
