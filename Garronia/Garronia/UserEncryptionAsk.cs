/*
 * When a compose window's ribbon loads, this reads the tenant key, fetches the tenant's status and
 * checks its licence. If either step fails, it shows a warning box, logs the failure and sends or
 * stores an audit record with the error message. Once those stages succeed, the tenant's settings
 * decide whether each of the two checkboxes starts ticked and whether the user may change it. The
 * ticked states are copied into two static flags, which the checkbox click handlers update again,
 * and this is how the user's choice leaves the ribbon. Because the flags are static, every compose
 * window shares them, and the most recent load or click wins.
 */
using NLog;
using OpenTracing;
using Garronia.Shared;
using System;

namespace Garronia
{
    public partial class UserEncryptionAsk
    {
        /// <summary>
        /// Shared by all instances and used for the debug messages written on the failure paths.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed, together with a stage name, to each TraceHelper call in the load handler.
        /// </summary>
        private static ITracer _tracer => Globals.ThisAddIn?.Tracer;

        // Variables initialised when execution starts.
        private Guid? _tenantKey;

        /// <summary>
        /// Whether the body should be encrypted: set by the EmailEncryptionMode switch on load and
        /// by the Mail Body checkbox on click.
        /// </summary>
        public static bool UserChooseMail { get; set; }

        /// <summary>
        /// Whether attachments should be encrypted: set by the AttachmentsArchivingMode switch on
        /// load and by the Attachments checkbox on click.
        /// </summary>
        public static bool UserChooseAttachments { get; set; }

        // Event handler. Initialises variables from properties, 
        // then works out the settings for this tenant
        // then finally makes the necessary modifications to the user interface.
        private void CustomerRibbon_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
        {
            // This must run first, because the later stages read _tenantKey, and this is the only
            // place in the class that assigns it. Without a key the status stage fails.
            OperationResult.Use(
                TraceHelper.Trace(_tracer, "Add-In::Get-Tenant-Key", () => SettingsHelper.GetTenantKey()),
                currentTenantKey => _tenantKey = currentTenantKey);

            // The three nested binds run innermost first: the status lookup, then the licence
            // check on that status, then the settings fetch. Each lambda receives the previous
            // stage's value, and the outermost lambda applies the settings to the ribbon.
            OperationResult.BindAsync(
                OperationResult.BindAsync(
                    OperationResult.BindAsync(
                        TraceHelper.TraceAsync(_tracer, "Add-In::Handle-Tenant-Status", async () =>
                            await OperationResult.UseErrorAsync(
                                OperationResult.BindErrorAsync(
                                    _tenantKey.HasValue ? LicenseHelper.GetTenantStatusAsync(_tenantKey.Value) : System.Threading.Tasks.Task.FromResult(OperationResult.Error<LicenseHelper.TenantStatus>(ThisAddIn.TenantKeyNotSet)),
                                    errorMessage => _tenantKey.HasValue ? LicenseHelper.GetPermissiveStatusIfOffline(errorMessage, _tenantKey.Value) : OperationResult.Error<LicenseHelper.TenantStatus>(errorMessage),
                                    _ => "Add-In Exception while getting tenant status."),
                                async errorMessage =>
                                {
                                    // The box is modal, so the log entry and the audit record
                                    // follow only after the user dismisses it. The user never sees
                                    // the error message itself, which goes only to the audit
                                    // record.
                                    System.Windows.Forms.MessageBox.Show("Your Garronia Add-In tenant key is invalid. Please, contact your administrator.", "Garronia Outlook Add-In Tenant Key Invalid", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);

                                    _logger.Debug("Tenant key is invalid.");
                                    // This uses the key read at load time (empty when none was
                                    // read), because no status object exists on this path.
                                    await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(_tenantKey ?? Guid.Empty, errorMessage);
                                },
                                _ => "Unexpected Add-In Exception")),
                        async (tenantStatus) => await TraceHelper.TraceAsync(_tracer, "Add-In::Handle-Tenant-License", async () =>
                            {
                                // A null status skips the licence check and yields null instead of
                                // raising an error.
                                if (tenantStatus == null)
                                {
                                    _logger.Debug("tenantStatus is null");
                                    return null;
                                }

                                var result = LicenseHelper.CheckLicense(tenantStatus);

                                return await OperationResult.UseErrorAsync(
                                    result,
                                    async errorMessage =>
                                    {
                                        _logger.Debug("Add-In Exception while checking tenant license. : " + errorMessage);

                                        // This follows the same pattern as the status failure
                                        // (modal warning, then log and audit), but the audit
                                        // record is keyed by the status's own TenantKey.
                                        System.Windows.Forms.MessageBox.Show("Your Garronia Add-In license is inactive. Please, contact your administrator.", "Garronia Outlook Add-In License Inactive", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);

                                        _logger.Debug("Tenant key is inactive.");
                                        await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(tenantStatus.TenantKey, errorMessage);
                                    },
                                    _ => "Add-In Exception while checking tenant license.");
                            })),
                    async (tenantStatus) => await TraceHelper.TraceAsync(_tracer, "Add-In::Handle-Tenant-Settings", async () => await SettingsHelper.GetTenantSettingsAsync(tenantStatus, _logger))),
                tenantSettings =>
                {
                    // Forced means ticked and locked, optional means ticked but the user may
                    // untick it, and disabled means unticked and locked. There is no default case,
                    // so any other mode keeps the designer state (attachments unticked) and leaves
                    // the flag unchanged.
                    switch (tenantSettings.AttachmentsArchivingMode)
                    {
                        case Shared.Models.Enums.AttachmentsArchivingMode.Archive:
                            AttachmentsEnc.Checked = true;
                            UserChooseAttachments = true;
                            AttachmentsEnc.Enabled = false;
                            break;

                        case Shared.Models.Enums.AttachmentsArchivingMode.AskArchive:
                            AttachmentsEnc.Checked = true;
                            UserChooseAttachments = true;
                            AttachmentsEnc.Enabled = true;
                            break;

                        case Shared.Models.Enums.AttachmentsArchivingMode.NotArchive:
                            AttachmentsEnc.Checked = false;
                            UserChooseAttachments = false;
                            AttachmentsEnc.Enabled = false;
                            break;
                    }

                    // The body uses the same three-way mapping. With an unlisted mode, the Mail
                    // Body box keeps its designer default of ticked and UserChooseMail keeps its
                    // previous value.
                    switch (tenantSettings.EmailEncryptionMode)
                    {
                        case Shared.Models.Enums.EmailEncryptionMode.Encrypt:
                            MailBodyEnc.Checked = true;
                            UserChooseMail = true;
                            MailBodyEnc.Enabled = false;
                            break;

                        case Shared.Models.Enums.EmailEncryptionMode.AskEncrypt:
                            MailBodyEnc.Checked = true;
                            UserChooseMail = true;
                            MailBodyEnc.Enabled = true;
                            break;

                        case Shared.Models.Enums.EmailEncryptionMode.NotEncrypt:
                            MailBodyEnc.Checked = false;
                            UserChooseMail = false;
                            MailBodyEnc.Enabled = false;
                            break;
                    }

                    // Ends the chain with a success result once both checkboxes have been set.
                    return OperationResult.Success(true);
                });

        }

        /// <summary>
        /// Checkbox event handler - so we know if the user wants to archive the email body.
        /// </summary>
        private void MailBodyEnc_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // By the time the Click event fires, Checked already holds the new state, so the flag
            // follows the box exactly.
            UserChooseMail = MailBodyEnc.Checked;
        }

        /// <summary>
        /// Checkbox event handler - so we know if the user wants to archive attachments
        /// </summary>
        private void AttachmentsEnc_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Works like the body handler, but for the attachments flag.
            UserChooseAttachments = AttachmentsEnc.Checked;
        }
    }
}
