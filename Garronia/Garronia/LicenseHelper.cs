using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Garronia
{
    public static class LicenseHelper
    {
        public class TenantStatus
        {
            public Guid TenantKey { get; set; }
            public DateTime LastChangedAt { get; set; }
            public bool IsLicenseValid { get; set; }
        }

        public static async Task<IOperationResult<TenantStatus>> GetTenantStatusAsync(Guid tenantKey)
            => await ServerHelper.GetTenantStatusAsync(tenantKey).BindAsync(status => OperationResult.ToResult(new TenantStatus
            {
                TenantKey = tenantKey,
                LastChangedAt = status.LastChangedAt,
                IsLicenseValid = status.IsLicenseValid
            }));

        /// <summary>
        /// Without any network the add-in goes on with its cached settings; otherwise the error stands.
        /// </summary>
        public static IOperationResult<TenantStatus> GetPermissiveStatusIfOffline(string errorMessage, Guid tenantKey)
            => NetworkInterface.GetIsNetworkAvailable()
                ? OperationResult.Error<TenantStatus>(errorMessage)
                : OperationResult.Success(new TenantStatus { TenantKey = tenantKey, LastChangedAt = DateTime.MinValue, IsLicenseValid = true });

        public static IOperationResult<TenantStatus> CheckLicense(TenantStatus status)
            => status.IsLicenseValid
                ? OperationResult.Success(status)
                : OperationResult.Error<TenantStatus>($"The licence of tenant {status.TenantKey} is not valid.");
    }
}
