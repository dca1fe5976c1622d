/*
 * Reads per-user add-in values from a current-user registry key (data folder, server address,
 * tenant key) and keeps each tenant's settings in a JSON cache file inside that data folder.
 * GetTenantSettingsAsync loads the cache or writes defaults, then fetches from the server when the
 * cached LastServerUpdateAt is missing or older than the tenant status's LastChangedAt. It maps
 * the server model through the ToLogic extensions, cleans the archive name and rewrites the cache.
 * An error from the refresh falls back to the settings already loaded. The data folder is
 * recomputed from the registry on every access and is shared with LogHelper.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NLog;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Garronia.Shared.Models.Enums;

namespace Garronia
{
    public static class SettingsHelper
    {
        #region Data
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Registry key read by ServerAddress, GetTenantKey and GetDataFolderName; each opens it
        /// afresh on every call.
        /// </summary>
        private const string TenantKeyRegistryPath = @"Software\Microsoft\Office\Outlook\Addins\GarroniaAddIn";
        private const string TenantKeyRegistryValueName = "OrganizationApiKey";
        private const string AddInDataFolderRegistryValueName = "DataFolderName";
        private const string ServerAddressRegistryValueName = "ServerAddress";
        private const string DefaultServerAddress = "https://server.example:443";

        #region Settings Data
        /// <summary>
        /// The "N" format writes the key as 32 hex digits without hyphens, giving each tenant its
        /// own cache file in the data folder.
        /// </summary>
        private static string GetSettingsCacheFileName(Guid tenantKey)
            => tenantKey.ToString("N") + "-settings.json";
        #endregion

        #endregion Data
        #region Methods
        #region Local Machine Methods

        /// <summary>
        /// Not cached: every read, including each DataFolderName call, reopens the registry key, so
        /// a changed registry value takes effect immediately.
        /// </summary>
        private static string _dataFolderName => GetDataFolderName();

        #region Settings Methods
        private static string GetPathToSettingsCacheFile(Guid tenantKey)
            => Path.Combine(_dataFolderName, GetSettingsCacheFileName(tenantKey));

        #endregion
        #endregion Local Machine Methods

        #region Server methods

        #region Settings methods
        /// <summary>
        /// Builds a chain of result steps: load or create the cache, refresh from the server if
        /// stale, then log a redacted copy. The settings come from the cache file when it is
        /// current and from the server otherwise. The cached or default settings are the fallback
        /// when the server step yields an error.
        /// </summary>
        public static async Task<IOperationResult<TenantSettings>> GetTenantSettingsAsync(LicenseHelper.TenantStatus tenantStatus, ILogger logger)
        {
            logger.Debug("GetTenantSettingsAsync: Start");

            return await (OperationResult
                .Try(() =>
                {
                    // With no tenant status, the first step yields null before any path or file
                    // access.
                    if (tenantStatus is null)
                        return null;

                    var pathToSettingsCacheFile = GetPathToSettingsCacheFile(tenantStatus.TenantKey);
                    logger.Debug("GetTenantSettingsAsync (GetPathToSettingsCacheFile): " + pathToSettingsCacheFile);

                    TenantSettings settings = null;

                    bool cacheFileExists = File.Exists(pathToSettingsCacheFile);

                    logger.Debug($"GetTenantSettingsAsync: (File.Exists): {cacheFileExists}");

                    // The cache file holds the JSON form of TenantSettings; when it is missing,
                    // the defaults are written first, so the file exists for the later steps.
                    if (cacheFileExists)
                        settings = JsonConvert.DeserializeObject<TenantSettings>(File.ReadAllText(pathToSettingsCacheFile));
                    else
                    {
                        settings = GetDefaultSettings(tenantStatus.TenantKey);

                        File.WriteAllText(pathToSettingsCacheFile, JsonConvert.SerializeObject(settings));
                    }

                    // The path travels with the settings so the server branch rewrites the same
                    // file.
                    return new
                    {
                        Settings = settings,
                        PathToCacheFile = pathToSettingsCacheFile
                    };

                })

                .BindAsync(async (currentInfo) =>
                {
                    if (currentInfo.Settings.LastServerUpdateAt.HasValue)
                        logger.Debug($"GetTenantSettingsAsync: {currentInfo.Settings.LastServerUpdateAt.Value} < {tenantStatus.LastChangedAt}");

                    logger.Debug("GetTenantSettingsAsync: currentInfo.Settings.LastServerUpdateAt.HasValue is null");

                    // Defaults carry a null LastServerUpdateAt, so a new cache always goes to the
                    // server. Example: a cached time of 10:00 against a tenant LastChangedAt of
                    // 10:05 triggers a fetch, while equal times keep the cache.
                    if (!currentInfo.Settings.LastServerUpdateAt.HasValue || currentInfo.Settings.LastServerUpdateAt.Value < tenantStatus.LastChangedAt)
                    {
                        logger.Debug("GetTenantSettingsAsync: Getting settings from Server.");

                        return await (ServerHelper
                                .GetTenantSettingsAsync(tenantStatus.TenantKey)
                                .BindAsync((serverSettings) => serverSettings.ToLogic(tenantStatus.TenantKey))
                                .BindAsync((newSettings) => OperationResult.Try(() =>
                                {
                                    // The archive name is cleaned before writing, so the cache
                                    // file stores the cleaned name.
                                    newSettings.ArchiveName = GetValidArchiveName(newSettings.ArchiveName);
                                    File.WriteAllText(currentInfo.PathToCacheFile, JsonConvert.SerializeObject(newSettings));
                                    return newSettings;
                                }))
                                .WithLoggingAsync(logger)
                                .IfErrorAsync(() => OperationResult.ToResult(currentInfo.Settings)));
                    }
                    else
                    {
                        logger.Debug("GetTenantSettingsAsync: Getting settings from cachefile");

                        // This branch cleans the archive name in memory only; the cache file is
                        // not rewritten.
                        currentInfo.Settings.ArchiveName = GetValidArchiveName(currentInfo.Settings.ArchiveName);

                        return OperationResult.ToResult(currentInfo.Settings);
                    }
                })
                .Bind((currentSettings) =>
                { 
                    // The logged copy is re-read from the cache file rather than taken from
                    // currentSettings. It has its email templates and SFTP credentials blanked,
                    // while the returned result keeps them intact.
                    var settingWithoutAuthData = JsonConvert.DeserializeObject<TenantSettings>(File.ReadAllText(GetPathToSettingsCacheFile(tenantStatus.TenantKey)));

                    settingWithoutAuthData.PasswordEmailTemplate = "";
                    settingWithoutAuthData.PasswordEmailSubjectTemplate = "";

                    settingWithoutAuthData.BccEmailTemplate = "";

                    if (settingWithoutAuthData.SftpSettings?.EmailTemplateSettings != null)
                    {
                        settingWithoutAuthData.SftpSettings.EmailTemplateSettings.EmailSubjectTemplate = "";
                        settingWithoutAuthData.SftpSettings.EmailTemplateSettings.EmailTemplate = "";
                    }
                    if (settingWithoutAuthData.SftpSettings?.SftpServerSettings != null)
                    {
                        settingWithoutAuthData.SftpSettings.SftpServerSettings.UserName = "";
                        settingWithoutAuthData.SftpSettings.SftpServerSettings.Password = "";
                    }

                    logger.Debug("GetTenantSettingsAsync: current settings: " + JsonConvert.SerializeObject(settingWithoutAuthData, Formatting.Indented));

                    return OperationResult.ToResult(currentSettings);
                })
            );

        }

        #endregion Settings methods
        #endregion Server methods

        #region Publics

        /// <summary>
        /// Replaces each invalid file-name character with an underscore, trims the name and ensures
        /// a .zip extension. Examples: "report:q1" becomes "report_q1.zip", "a.tar" becomes
        /// "a.tar.zip" and "Data.ZIP" is kept. Null, blank, ".zip" or ".ZIP" give "Archive.zip".
        /// </summary>
        public static string GetValidArchiveName(string archiveName)
        {
            try
            {
                // The invalid characters are escaped into one character class, so a single Replace
                // call handles all of them.
                var invalids = new Regex("[" + Regex.Escape(string.Join("", Path.GetInvalidFileNameChars())) + "]");

                archiveName = invalids.Replace(archiveName ?? "", "_").Trim();

                if (string.IsNullOrEmpty(archiveName) || archiveName.ToLower() == ".zip")
                    return "Archive.zip";

                if (Path.GetExtension(archiveName).ToLower() != ".zip")
                    archiveName += ".zip";

                return archiveName;

            }
            catch
            {
                // Any exception while cleaning gives the same name as an empty input.
                return "Archive.zip";
            }
        }

        /// <summary>
        /// These nested types are what the cache file serializes. Newtonsoft matches properties by
        /// name, so a renamed property stays at its default when an older cache file is read.
        /// </summary>
        public class EmailTemplateSettings
        {
            public bool UseEmailTemplate { get; set; }
            public EmailTemplateFormat EmailTemplateFormat { get; set; }
            public string EmailSubjectTemplate { get; set; }
            public string EmailTemplate { get; set; }
        }

        public class SftpSettings
        {
            public SftpServerSettings SftpServerSettings { get; set; }
            public EmailTemplateSettings EmailTemplateSettings { get; set; }
        }

        /// <summary>
        /// LastServerUpdateAt is the server's change time, converted to UTC in ToLogic, and is
        /// compared with the tenant status to decide whether the cache is stale.
        /// </summary>
        public class TenantSettings
        {
            public Guid? TenantKey { get; set; }
            public DateTime? LastServerUpdateAt { get; set; }
            public bool UseExtensionFilter { get; set; }
            public string[] ExtensionFilterList { get; set; }
            public AttachmentsArchivingMode AttachmentsArchivingMode { get; set; }
            public AttachmentsDeliveryTransportType AttachmentsDeliveryTransportType { get; set; }
            public EmailEncryptionMode EmailEncryptionMode { get; set; }
            public bool UsePasswordEmailTemplate { get; set; }
            public string PasswordEmailSubjectTemplate { get; set; }
            public string PasswordEmailTemplate { get; set; }
            public bool PasswordEmailSendFromSpecialAddress { get; set; }
            public AuditFor AuditFor { get; set; }
            public SftpSettings SftpSettings { get; set; }
            public EmailTemplateFormat PasswordEmailTemplateFormat { get; set; }
            public bool UseBccEmail { get; set; }
            public string[] BccEmailAddresses { get; set; }
            public string BccEmailTemplate { get; set; }
            public EmailTemplateFormat BccEmailTemplateFormat { get; set; }
            public string ArchiveName { get; set; }
            public bool UseDomainsWhiteList { get; set; }
            public string[] DomainsWhiteList { get; set; }
        }

        /// <summary>
        /// Also used by LogHelper to place log files.
        /// </summary>
        public static string DataFolderName => _dataFolderName;

        public static string ServerAddress
        {
            get
            {
                using var registryKey = Registry.CurrentUser.OpenSubKey(TenantKeyRegistryPath);
                var serverAddress = registryKey?.GetValue(ServerAddressRegistryValueName)?.ToString();
                // A missing key, a missing value or an empty string all fall back to
                // DefaultServerAddress.
                return string.IsNullOrEmpty(serverAddress) ? DefaultServerAddress : serverAddress;
            }
        }

        /// <summary>
        /// An absent key, an absent value and text that does not parse as a GUID all yield a null
        /// key.
        /// </summary>
        public static IOperationResult<Guid?> GetTenantKey()
            => OperationResult.Try(() =>
            {
                using var registryKey = Registry.CurrentUser.OpenSubKey(TenantKeyRegistryPath);
                if (registryKey is null)
                    return (Guid?)null;

                var tenantKey = registryKey.GetValue(TenantKeyRegistryValueName);
                if (tenantKey is null)
                    return (Guid?)null;

                return Guid.TryParse(tenantKey.ToString(), out var tenantKeyGuid)
                    ? tenantKeyGuid
                    : (Guid?)null;
            });

        #endregion
        #region Privates

        /// <summary>
        /// Settings written to a new cache file. Enum properties not set here keep their default
        /// value, and the null LastServerUpdateAt makes the next step fetch from the server.
        /// </summary>
        private static TenantSettings GetDefaultSettings(Guid? tenantKey)
            => new TenantSettings
            {
                TenantKey = tenantKey,
                LastServerUpdateAt = null,
                UseExtensionFilter = false,
                ExtensionFilterList = Array.Empty<string>(),
                UsePasswordEmailTemplate = false,
                PasswordEmailSubjectTemplate = null,
                PasswordEmailTemplate = null,
                PasswordEmailSendFromSpecialAddress = false,
                AuditFor = AuditFor.WithAttachments,
                SftpSettings = null,
                PasswordEmailTemplateFormat = EmailTemplateFormat.Text,
                UseBccEmail = false,
                BccEmailAddresses = Array.Empty<string>(),
                BccEmailTemplate = null,
                BccEmailTemplateFormat = EmailTemplateFormat.Text,
                ArchiveName = "Archive.zip",
                DomainsWhiteList = null,
                UseDomainsWhiteList = false
            };

        /// <summary>
        /// Port text that does not parse becomes 0. The template format is Html only for
        /// "text/html" in any letter case, otherwise Text; a null UseEmailTemplate becomes false.
        /// </summary>
        private static SftpSettings ToLogic(this Shared.Models.Api.SftpSettingsApi sftpSettings)
            => new SftpSettings
            {
                SftpServerSettings = new SftpServerSettings
                {
                    HostName = sftpSettings.ServerSettings.Host,
                    Port = int.TryParse(sftpSettings.ServerSettings.Port, out var portNumber) ? portNumber : 0,
                    UserName = sftpSettings.ServerSettings.Username,
                    Password = sftpSettings.ServerSettings.Password,
                    Directory = sftpSettings.ServerSettings.Directory
                },
                EmailTemplateSettings = new EmailTemplateSettings
                {
                    UseEmailTemplate = sftpSettings.EmailTemplateSettings.UseEmailTemplate ?? false,
                    EmailTemplateFormat = "text/html".Equals(sftpSettings.EmailTemplateSettings.EmailTemplateFormat, StringComparison.InvariantCultureIgnoreCase)
                        ? EmailTemplateFormat.Html
                        : EmailTemplateFormat.Text,
                    EmailSubjectTemplate = sftpSettings.EmailTemplateSettings.EmailSubjectTemplate,
                    EmailTemplate = sftpSettings.EmailTemplateSettings.EmailTemplate
                }
            };

        /// <summary>
        /// Maps the server model onto the cached model, replacing unset or unrecognised values with
        /// defaults.
        /// </summary>
        private static IOperationResult<TenantSettings> ToLogic(this ServerHelper.TenantSettings settings, Guid tenantKey)
        {
            SftpSettings sftpSettings = settings.SftpSettings?.ToLogic();

            // Parsing is case-sensitive for the archiving mode and transport type but ignores case
            // for the encryption mode; text that does not parse takes the fallback on the
            // following lines.
            var attachmentsArchivingMode = Enum.TryParse<AttachmentsArchivingMode>(settings.AttachmentsArchivingMode, out var attachmentsArchivingModeValue)
                ? attachmentsArchivingModeValue
                : Shared.Models.Enums.AttachmentsArchivingMode.Archive;

            var attachmentsDeliveryTransportType = Enum.TryParse<AttachmentsDeliveryTransportType>(settings.AttachmentsDeliveryTransportType, out var attachmentsDeliveryTransportTypeValue)
?  attachmentsDeliveryTransportTypeValue
    : AttachmentsDeliveryTransportType.Outlook;

            var emailEncryptionMode = Enum.TryParse<EmailEncryptionMode>(settings.EmailEncryptionMode, ignoreCase: true, out var emailEncryptionModeValue)
                ? emailEncryptionModeValue
                : EmailEncryptionMode.Encrypt;

            // Nullable booleans default to false and the extension and BCC arrays to empty, while
            // DomainsWhiteList and the templates stay as given. LastChangedAt is converted to UTC.
            // ArchiveName is copied raw and is cleaned by the caller.
            return OperationResult.ToResult(new TenantSettings
            {
                TenantKey = tenantKey,
                LastServerUpdateAt = settings.LastChangedAt.ToUniversalTime(),
                UseExtensionFilter = settings.UseExtensionFilter ?? false,
                AttachmentsArchivingMode = attachmentsArchivingMode,
                AttachmentsDeliveryTransportType = attachmentsDeliveryTransportType,
                EmailEncryptionMode = emailEncryptionMode,
                ExtensionFilterList = settings.ExtensionFilterList ?? Array.Empty<string>(),
                UsePasswordEmailTemplate = settings.UsePasswordEmailTemplate ?? false,
                PasswordEmailSubjectTemplate = settings.PasswordEmailSubjectTemplate,
                PasswordEmailTemplate = settings.PasswordEmailTemplate,
                PasswordEmailSendFromSpecialAddress = settings.PasswordEmailSendFromSpecialAddress ?? false,
                AuditFor = "all".Equals(settings.AuditFor, StringComparison.InvariantCultureIgnoreCase)
                    ? AuditFor.All
                    : AuditFor.WithAttachments,
                SftpSettings = sftpSettings,
                PasswordEmailTemplateFormat = "text/html".Equals(settings.PasswordEmailTemplateFormat, StringComparison.InvariantCultureIgnoreCase)
                    ? EmailTemplateFormat.Html
                    : EmailTemplateFormat.Text,
                UseBccEmail = settings.UseBccEmail ?? false,
                BccEmailAddresses = settings.BccEmailAddresses ?? Array.Empty<string>(),
                BccEmailTemplate = settings.BccEmailTemplate,
                BccEmailTemplateFormat = "text/html".Equals(settings.BccEmailTemplateFormat, StringComparison.InvariantCultureIgnoreCase)
                    ? EmailTemplateFormat.Html
                    : EmailTemplateFormat.Text,
                ArchiveName = settings.ArchiveName,
                DomainsWhiteList = settings.DomainsWhiteList,
                UseDomainsWhiteList = settings.UseDomainsWhiteList ?? false
            });
        }

        /// <summary>
        /// Fallback folder: garronia under the user's roaming application data folder.
        /// </summary>
        private static string GetDefaultDataFolderName()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "garronia");

        /// <summary>
        /// Uses the registry value only when the key exists and the value is non-empty; every other
        /// case returns the default folder. The value is not checked for existence.
        /// </summary>
        private static string GetDataFolderName()
        {
            using var registryKey = Registry.CurrentUser.OpenSubKey(TenantKeyRegistryPath);
            if (registryKey is null)
                return GetDefaultDataFolderName();

            var addInDataFolderRegistryValue = registryKey.GetValue(AddInDataFolderRegistryValueName);
            if (addInDataFolderRegistryValue is null)
                return GetDefaultDataFolderName();

            var addInDataFolderRegistryValueString = addInDataFolderRegistryValue.ToString();
            if (string.IsNullOrEmpty(addInDataFolderRegistryValueString))
                return GetDefaultDataFolderName();

            return addInDataFolderRegistryValueString;
        }
        #endregion
        #endregion Methods
    }
}
