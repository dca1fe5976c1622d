/*
 * Fetches tenant status and settings from a configured server, and posts audit records and
 * email-encryption data to it, over HTTP with JSON bodies. Each public method builds a relative
 * path from Endpoints and passes it with Endpoints.BaseAddress to GetAsync or PostAsync. Those
 * call the string-returning transport helpers and deserialize the body into an anonymous template
 * type. The public method then turns a non-blank ErrorMessage field into an error result, or
 * copies the fields into its own model. Every step is chained through OperationResult's Try,
 * TryAsync, BindAsync and BindErrorAsync, and each request uses its own HttpClient, so no
 * connection state is shared between calls.
 */
using Garronia.Shared.Models.Api;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static Garronia.OperationResult;

namespace Garronia
{
    public static class ServerHelper
    {
        /// <summary>
        /// Status handed to callers; the server's ErrorMessage and TenantKey are dropped when it is
        /// built.
        /// </summary>
        public class TenantStatus
        {
            public bool IsLicenseValid { get; set; }
            public DateTime LastChangedAt { get; set; }
        }

        /// <summary>
        /// Client-side copy of the tenant's configuration; the nullable booleans stay null when the
        /// server omits the field, so an omitted value stays distinct from false.
        /// </summary>
        public class TenantSettings
        {
            public string TenantKey { get; set; }

            public bool? UseExtensionFilter { get; set; }
            public string[] ExtensionFilterList { get; set; }

            public string AttachmentsArchivingMode { get; set; }
            public string AttachmentsDeliveryTransportType { get; set; }

            public bool? UsePasswordEmailTemplate { get; set; }
            public string PasswordEmailSubjectTemplate { get; set; }
            public string PasswordEmailTemplate { get; set; }
            public string PasswordEmailTemplateFormat { get; set; }
            public bool? PasswordEmailSendFromSpecialAddress { get; set; }

            public string AuditFor { get; set; }
            public SftpSettingsApi SftpSettings { get; set; }
            public bool? UseBccEmail { get; set; }
            public string[] BccEmailAddresses { get; set; }
            public string BccEmailTemplate { get; set; }
            public string BccEmailTemplateFormat { get; set; }
            public DateTime LastChangedAt { get; set; }
            public string EmailEncryptionMode { get; set; }

            public string ArchiveName { get; set; }

            public bool? UseDomainsWhiteList { get; set; }
            public string[] DomainsWhiteList { get; set; }
        }

        /// <summary>
        /// Body posted to the audit endpoint; it is serialized with Newtonsoft defaults, so the
        /// JSON property names are these property names unchanged.
        /// </summary>
        public class AuditRecord
        {
            public string From { get; set; }
            public string To { get; set; }
            public string Cc { get; set; }
            public string Bcc { get; set; }
            public string[] Recipients { get; set; }
            public string Subject { get; set; }
            public string TenantKey { get; set; }
            public string Password { get; set; }
            public string Location { get; set; }
            public Attachment[] Attachments { get; set; }
            public string AttachmentsArchivingMode { get; set; }
            public string AttachmentsArchivingChoice { get; set; }
            public string EmailEncryptChoice { get; set; }
            public string AttachmentsDeliveryTransportType { get; set; }
            public string SftpUrl { get; set; }
            public bool PasswordEmailSendFromSpecialAddress { get; set; }
            public string ErrorMessage { get; set; }
            public DateTime CreatedAt { get; set; }
            public string IdNumberDetectionStatus { get; set; }
            public string EmailEncryptionLookupId { get; set; }
            public string SenderCulture { get; set; }

            public class Attachment
            {
                public string FileName { get; set; }
                public bool CompressedByClient { get; set; }
            }
        }

        public static class Endpoints
        {
            public static string BaseAddress => SettingsHelper.ServerAddress;

            public const string AuditPost = "/audit";

            public const string EmailEncryptionPost = "/emailencryption/key";

            public static string TenantStatusGet(Guid tenantKey)
            {
                return $"/tenant/{tenantKey}/status";
            }

            public static string TenantGet(Guid tenantKey)
            {
                return $"/tenant/{tenantKey}";
            }

            public static string EmailEncryptionGet(string lookupId, string recipientEmailAddress)
            {
                return $"/emailencryption/key/?lookupid={Uri.EscapeDataString(lookupId ?? string.Empty)}&recipientemailaddress={Uri.EscapeDataString(recipientEmailAddress ?? string.Empty)}";
            }
        }

        public static async Task<IOperationResult<TenantStatus>> GetTenantStatusAsync(Guid tenantKey)
        {
            // The anonymous object serves only as a type template for deserialization; its values
            // are never read. Fields missing from the JSON keep their defaults, so an absent
            // IsLicenseValid reads as false.
            return await (await GetAsync(Endpoints.BaseAddress, () => { return Endpoints.TenantStatusGet(tenantKey); }, new
            {
                ErrorMessage = default(string),
                IsLicenseValid = default(bool),
                TenantKey = default(Guid),
                LastChangedAt = default(DateTime)
            })).BindAsync((result) =>
            {
                // A reply that parses but carries a non-blank ErrorMessage becomes an error result
                // with that text; a whitespace-only message counts as no error.
                if (!string.IsNullOrWhiteSpace(result.ErrorMessage)) return Error<TenantStatus>(result.ErrorMessage);

                return ToResult(
                    new TenantStatus
                    {
                        IsLicenseValid = result.IsLicenseValid,
                        LastChangedAt = result.LastChangedAt
                    });
            });
        }

        public static async Task<IOperationResult<TenantSettings>> GetTenantSettingsAsync(Guid tenantKey)
        {
            // The template mirrors TenantSettings plus ErrorMessage; TenantKey is read back as a
            // string here, unlike the Guid sent in the path.
            return await (await GetAsync(Endpoints.BaseAddress, () => { return Endpoints.TenantGet(tenantKey); }, new
            {
                TenantKey = default(string),
                UseExtensionFilter = default(bool?),
                ExtensionFilterList = default(string[]),
                AttachmentsArchivingMode = default(string),
                AttachmentsDeliveryTransportType = default(string),
                UsePasswordEmailTemplate = default(bool?),
                PasswordEmailSubjectTemplate = default(string),
                PasswordEmailTemplate = default(string),
                PasswordEmailTemplateFormat = default(string),
                PasswordEmailSendFromSpecialAddress = default(bool?),
                AuditFor = default(string),
                SftpSettings = default(SftpSettingsApi),
                UseBccEmail = default(bool?),
                BccEmailAddresses = default(string[]),
                BccEmailTemplate = default(string),
                BccEmailTemplateFormat = default(string),
                LastChangedAt = default(DateTime),
                EmailEncryptionMode = default(string),
                ArchiveName = default(string),
                ErrorMessage = default(string),
                DomainsWhiteList = default(string[]),
                UseDomainsWhiteList = default(bool?)
            })).BindAsync((result) =>
            {
                if (!string.IsNullOrWhiteSpace(result.ErrorMessage)) return Error<TenantSettings>(result.ErrorMessage);

                // Copies field by field; a property added to TenantSettings must also be added to
                // the template above and to this initializer, or it stays at its default.
                return ToResult(
                    new TenantSettings
                    {
                        TenantKey = result.TenantKey,
                        UseExtensionFilter = result.UseExtensionFilter,
                        ExtensionFilterList = result.ExtensionFilterList,
                        AttachmentsArchivingMode = result.AttachmentsArchivingMode,
                        AttachmentsDeliveryTransportType = result.AttachmentsDeliveryTransportType,
                        EmailEncryptionMode = result.EmailEncryptionMode,
                        UsePasswordEmailTemplate = result.UsePasswordEmailTemplate,
                        PasswordEmailSubjectTemplate = result.PasswordEmailSubjectTemplate,
                        PasswordEmailTemplate = result.PasswordEmailTemplate,
                        PasswordEmailTemplateFormat = result.PasswordEmailTemplateFormat,
                        PasswordEmailSendFromSpecialAddress = result.PasswordEmailSendFromSpecialAddress,
                        AuditFor = result.AuditFor,
                        SftpSettings = result.SftpSettings,
                        UseBccEmail = result.UseBccEmail,
                        BccEmailAddresses = result.BccEmailAddresses,
                        BccEmailTemplate = result.BccEmailTemplate,
                        BccEmailTemplateFormat = result.BccEmailTemplateFormat,
                        LastChangedAt = result.LastChangedAt,
                        ArchiveName = result.ArchiveName,
                        DomainsWhiteList = result.DomainsWhiteList,
                        UseDomainsWhiteList = result.UseDomainsWhiteList
                    });
            });
        }

        public static async Task<IOperationResult<string>> PostAuditRecordAsync(AuditRecord record)
        {
            // The audit reply is read as an object with ErrorMessage and Result; Result becomes
            // the success value and is null if that field is absent.
            return await (await PostAsync(Endpoints.BaseAddress, Endpoints.AuditPost, record, new { ErrorMessage = default(string), Result = default(string) })).BindAsync((result) =>
            {
                return (!string.IsNullOrWhiteSpace(result.ErrorMessage)) ? Error<string>(result.ErrorMessage) : ToResult(result.Result);
            });
        }
        public static async Task<IOperationResult<string>> GetEmailEncryptionAsync(string lookupId, string recipientEmailAddress)
        {
            // Unlike the other calls, the raw response body is returned as is, with no JSON
            // parsing and no ErrorMessage check.
            return await (await GetStringResultFromGetAsync(Endpoints.BaseAddress, () => { return Endpoints.EmailEncryptionGet(lookupId, recipientEmailAddress); }))
                         .BindAsync((result) =>
                         {
                             return ToResult(result);
                         });
        }

        public static async Task<IOperationResult<string>> PostEmailEncryptionAsync(object record)
        {
            // Passing string.Empty makes T string, so the reply is parsed as a JSON string: a body
            // of "abc" with quotes yields abc, while a body that is not valid JSON fails inside
            // Try.
            return await (await PostAsync(Endpoints.BaseAddress, Endpoints.EmailEncryptionPost, record, string.Empty)).BindAsync((result) =>
            {
                return ToResult(result);
            });
        }

        /// <summary>
        /// The deserializer runs inside Try on the reply text from GetStringResultFromPostAsync;
        /// only respObject's type matters, not its values.
        /// </summary>
        private static async Task<IOperationResult<T>> PostAsync<T>(string baseAddress, string endpoint, object postObject, T respObject)
        {
            return await (await GetStringResultFromPostAsync(baseAddress, endpoint, postObject))
                         .BindAsync((responseString) =>
                         {
                             return Try(() =>
                             {
                                 return Newtonsoft.Json.JsonConvert.DeserializeAnonymousType<T>(responseString, respObject);
                             });
                         });
        }

        /// <summary>
        /// GET counterpart of PostAsync; getEndpoint is a delegate, so the path is built only when
        /// the transport helper makes the request.
        /// </summary>
        private static async Task<IOperationResult<T>> GetAsync<T>(string baseAddress, Func<string> getEndpoint, T respObject)
        {
            return await (await GetStringResultFromGetAsync(baseAddress, getEndpoint))
                         .BindAsync((responseString) =>
                         {
                             return Try(() =>
                             {
                                 return Newtonsoft.Json.JsonConvert.DeserializeAnonymousType<T>(responseString, respObject);
                             });
                         });
        }

        private static async Task<IOperationResult<string>> GetStringResultFromPostAsync(string baseAddress, string endpoint, object postObject)
        {
            // Serialization runs first, so the JSON text exists before any connection is opened.
            return await ((await Try(() =>
                                  {
                                      return Newtonsoft.Json.JsonConvert.SerializeObject(postObject);
                                  })
                                 .BindAsync(async (json) =>
                                 {
                                     return await TryAsync(async () =>
                                     {
                                         // Creates a new HttpClient on every call and disposes it
                                         // together with the response and content once the body
                                         // has been read.
                                         using (HttpClient httpClient = new HttpClient())
                                         {
                                             httpClient.BaseAddress = new Uri(baseAddress);
                                             // Accept asks for JSON. The body is read whatever the
                                             // status code, so error replies reach the callers'
                                             // ErrorMessage checks like any other text.
                                             httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                             using (HttpResponseMessage response = await httpClient.PostAsync(endpoint, new StringContent(json, Encoding.UTF8, "application/json")))
                                             {
                                                 using (HttpContent responseContent = response.Content)
                                                 {
                                                     return await responseContent.ReadAsStringAsync();
                                                 }
                                             }
                                         }
                                     });
                                 })))
                                .BindErrorAsync((error) =>
                                {
                                    return Error<string>(error);
                                }, (ex) =>
                                {
                                    // The second delegate turns an exception into message text,
                                    // using the inner exception's message when one exists and
                                    // otherwise its own; the first delegate wraps that text as an
                                    // error result.
                                    return ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                                });
        }

        private static async Task<IOperationResult<string>> GetStringResultFromGetAsync(string baseAddress, Func<string> getEndpoint)
        {
            // Unlike the POST helper, sends no Accept header and no body; it uses the same
            // per-call client and the same error mapping.
            return await (await TryAsync(async () =>
                          {
                              using (HttpClient httpClient = new HttpClient())
                              {
                                  httpClient.BaseAddress = new Uri(baseAddress);

                                  // getEndpoint is invoked here, inside TryAsync, so the path is
                                  // built just before the request.
                                  using (HttpResponseMessage response = await httpClient.GetAsync(getEndpoint()))
                                  {
                                      using (HttpContent responseContent = response.Content)
                                      {
                                          return await responseContent.ReadAsStringAsync();
                                      }
                                  }
                              }
                          })
                         ).BindErrorAsync((error) =>
                         {
                             return Error<string>(error);
                         }, (ex) =>
                         {
                             return ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                         });
        }


    }
}
