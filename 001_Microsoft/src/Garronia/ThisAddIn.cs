using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using OpenTracing;
using Garronia.Shared.Models.Enums;
using Outlook = Microsoft.Office.Interop.Outlook;
using static Garronia.MailHelper;

namespace Garronia
{
    /// <summary>The add-in as Outlook loads it: the host calls Initialize, then raises Startup.</summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        internal const string CancelledByUser = "The user cancelled the sending.";
        private readonly List<OutlookExplorer> _explorers = new List<OutlookExplorer>();
        private Outlook.Explorers _explorersCollection;

        internal Outlook.Application Application;

        internal ITracer Tracer { get; private set; }

        public void Initialize(Outlook.Application application, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            Application = application;
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            Startup += ThisAddIn_Startup;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            LogHelper.SetupNLogWithConfigFile()
                .Match(source => OperationResult.Success(source), _ => LogHelper.SetupNLogWithHardcodedValues(), _ => LogHelper.SetupNLogWithHardcodedValues())
                .Use(source => _logger.Info($"Logging set up from {source.ToReadableString()}"));

            TraceHelper.CreateTracer().WithLogging(_logger).Use(tracer => Tracer = tracer);

            // The compose ribbon: the host shows it on each compose window.
            new UserEncryptionAsk();

            _explorersCollection = Application.Explorers;
            foreach (Outlook.Explorer explorer in _explorersCollection)
                AddExplorer(explorer);
            _explorersCollection.NewExplorer += AddExplorer;

            Application.ItemSend += Application_ItemSend;
        }

        private void AddExplorer(Outlook.Explorer explorer)
        {
            var wrapper = new OutlookExplorer(explorer);
            wrapper.Close += (sender, e) => _explorers.Remove(wrapper);
            _explorers.Add(wrapper);
        }

        private void Application_ItemSend(object item, ref bool cancel)
        {
            if (!(item is Outlook.ItemEvents_10_Event outlookItem) || !outlookItem.IsValidItem())
                return;

            var result = Task.Run(() => ProcessSendingAsync(outlookItem)).Result;
            cancel = result.Match(sent => !sent, _ => true, _ => true);
        }

        private async Task<IOperationResult<bool>> ProcessSendingAsync(Outlook.ItemEvents_10_Event outlookItem)
        {
            var tenantKey = Guid.Empty;
            var result = await SettingsHelper.GetTenantKey()
                .Bind(key => key.HasValue ? OperationResult.Success(tenantKey = key.Value) : OperationResult.Error<Guid>("The tenant key is not set."))
                .BindAsync(key => LicenseHelper.GetTenantStatusAsync(key)
                    .BindErrorAsync(errorMessage => LicenseHelper.GetPermissiveStatusIfOffline(errorMessage, key), ex => ex.Message))
                .BindAsync(LicenseHelper.CheckLicense)
                .BindAsync(status => SettingsHelper.GetTenantSettingsAsync(status, _logger))
                .BindAsync(SftpHelper.PrepareSftpInstance)
                .BindAsync(settings => settings.CreateMailProcessingContext(outlookItem, Application)
                    .Then(CheckDomainsWhiteList)
                    .Then(CollectSenderInfo)
                    .Then(CollectContentInfo)
                    .Then(CollectRecipientsInfo)
                    .Then(TranslateRecipientsInfo)
                    .Then(StoreMailItem)
                    .Then(CheckForId)
                    .Then(CompressAttachments))
                .BindAsync(context => context == null ? Task.FromResult(Cancelled()) : context.EncryptEmailBody())
                .BindAsync(context => OperationResult.Success(context)
                    .Then(SendPasswordEmail)
                    .Then(SendSftpLinkEmail))
                .BindAsync(async context =>
                {
                    if (await context.GetIsAuditForConditionMet().Match(Task.FromResult, _ => Task.FromResult(false), _ => Task.FromResult(false)))
                        await AuditHelper.SendOrStoreAuditRecordAsync(ToAuditRecord(context));
                    return OperationResult.Success(true);
                });

            return await result.WithLogging(_logger).Match(
                sent => Task.FromResult(result),
                async error =>
                {
                    if (error != CancelledByUser)
                        await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(tenantKey, error);
                    return result;
                },
                async exception =>
                {
                    await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(tenantKey, exception.Message);
                    return result;
                });
        }

        private static IOperationResult<MailProcessingContext> Cancelled() => OperationResult.Error<MailProcessingContext>(CancelledByUser);

        private static ServerHelper.AuditRecord ToAuditRecord(MailProcessingContext context)
        {
            string Info(MailInfoField field) => context.MailInfo.TryGetValue(field, out var value) ? value : null;
            string[] List(MailInfoField field) => (Info(field) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            var settings = context.TenantSettings;
            return new ServerHelper.AuditRecord
            {
                From = Info(MailInfoField.From),
                To = Info(MailInfoField.To),
                Cc = Info(MailInfoField.Cc),
                Bcc = Info(MailInfoField.Bcc),
                Recipients = List(MailInfoField.Recipients),
                Subject = Info(MailInfoField.Subject),
                TenantKey = settings.TenantKey?.ToString(),
                Password = Info(MailInfoField.ArchivePassword),
                Attachments = List(MailInfoField.CompressedAttachments)
                    .Select(name => new ServerHelper.AuditRecord.Attachment { FileName = name, CompressedByClient = true })
                    .Concat(List(MailInfoField.SkippedAttachments).Select(name => new ServerHelper.AuditRecord.Attachment { FileName = name }))
                    .ToArray(),
                AttachmentsArchivingMode = settings.AttachmentsArchivingMode.ToString(),
                AttachmentsArchivingChoice = Info(MailInfoField.AttachmentsArchivingChoice),
                EmailEncryptChoice = Info(MailInfoField.EmailEncryptChoice),
                AttachmentsDeliveryTransportType = settings.AttachmentsDeliveryTransportType.ToString(),
                SftpUrl = Info(MailInfoField.SftpLink),
                PasswordEmailSendFromSpecialAddress = settings.PasswordEmailSendFromSpecialAddress,
                CreatedAt = DateTime.UtcNow,
                IdNumberDetectionStatus = Info(MailInfoField.IdNumberDetectionStatus),
                EmailEncryptionLookupId = Info(MailInfoField.LookupID),
                SenderCulture = CultureInfo.CurrentCulture.Name
            };
        }
    }

    internal static class SendingStages
    {
        /// <summary>Runs the next stage, unless the last one gave back no context because the user cancelled.</summary>
        internal static IOperationResult<MailProcessingContext> Then(this IOperationResult<MailProcessingContext> source, Func<MailProcessingContext, IOperationResult<MailProcessingContext>> stage)
            => source.Bind(context => context == null ? OperationResult.Error<MailProcessingContext>(ThisAddIn.CancelledByUser) : stage(context));
    }
}
