using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Garronia
{
    public static class AuditHelper
    {
        public static Task<IOperationResult<string>> SendOrStoreTenantErrorAuditRecordAsync(Guid tenantKey, string errorMessage)
            => SendOrStoreAuditRecordAsync(new ServerHelper.AuditRecord
            {
                TenantKey = tenantKey.ToString(),
                ErrorMessage = errorMessage,
                CreatedAt = DateTime.UtcNow,
                SenderCulture = CultureInfo.CurrentCulture.Name
            });

        /// <summary>Posts the record; where posting fails, stores it in the data folder.</summary>
        public static async Task<IOperationResult<string>> SendOrStoreAuditRecordAsync(ServerHelper.AuditRecord record)
            => await ServerHelper.PostAuditRecordAsync(record).BindErrorAsync(
                error => OperationResult.Try(() =>
                {
                    Directory.CreateDirectory(SettingsHelper.DataFolderName);
                    var path = Path.Combine(SettingsHelper.DataFolderName, $"audit-{Guid.NewGuid():N}.json");
                    File.WriteAllText(path, JsonConvert.SerializeObject(record));
                    return path;
                }),
                exception => exception.Message);
    }
}
