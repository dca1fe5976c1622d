using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using OpenTracing;
using Garronia.Shared.Models.Enums;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Garronia
{
    /// <summary>The add-in as Outlook loads it: the host calls Initialize, then raises Startup.</summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        internal const string CancelledByUser = "The user cancelled the sending.";
        internal const string TenantKeyNotSet = "The tenant key is not set.";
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
                .Bind(key => key.HasValue ? OperationResult.Success(tenantKey = key.Value) : OperationResult.Error<Guid>(TenantKeyNotSet))
                .BindAsync(key => LicenseHelper.GetTenantStatusAsync(key)
                    .BindErrorAsync(errorMessage => LicenseHelper.GetPermissiveStatusIfOffline(errorMessage, key), ex => ex.Message))
                .BindAsync(LicenseHelper.CheckLicense)
                .BindAsync(status => SettingsHelper.GetTenantSettingsAsync(status, _logger))
                .BindAsync(SftpHelper.PrepareSftpInstance)
                .BindAsync(settings => settings.CreateMailProcessingContext(outlookItem, Application)
                    .Then(context => context.CheckDomainsWhiteList())
                    .Then(context => context.CollectSenderInfo())
                    .Then(context => context.CollectContentInfo())
                    .Then(context => context.CollectRecipientsInfo())
                    .Then(context => context.TranslateRecipientsInfo())
                    .Then(context => context.StoreMailItem())
                    .Then(context => context.CheckForId())
                    .Then(context => context.CompressAttachments()))
                .BindAsync(context => context == null ? Task.FromResult(Cancelled()) : context.EncryptEmailBody())
                .BindAsync(context => OperationResult.Success(context)
                    .Then(context => context.SendPasswordEmail())
                    .Then(context => context.SendSftpLinkEmail()))
                .BindAsync(async context =>
                {
                    if (context.GetIsAuditForConditionMet().Match(met => met, _ => false, _ => false))
                        await AuditHelper.SendOrStoreAuditRecordAsync(ToAuditRecord(context));
                    return OperationResult.Success(true);
                });

            return await result.WithLogging(_logger).Match<Task<IOperationResult<bool>>>(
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

        private static IOperationResult<MailHelper.MailProcessingContext> Cancelled() => OperationResult.Error<MailHelper.MailProcessingContext>(CancelledByUser);

        private static ServerHelper.AuditRecord ToAuditRecord(MailHelper.MailProcessingContext context)
        {
            string Info(MailHelper.MailInfoField field) => context.MailInfo.TryGetValue(field, out var value) ? value : null;
            string[] List(MailHelper.MailInfoField field) => (Info(field) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            var settings = context.TenantSettings;
            return new ServerHelper.AuditRecord
            {
                From = Info(MailHelper.MailInfoField.From),
                To = Info(MailHelper.MailInfoField.To),
                Cc = Info(MailHelper.MailInfoField.Cc),
                Bcc = Info(MailHelper.MailInfoField.Bcc),
                Recipients = List(MailHelper.MailInfoField.Recipients),
                Subject = Info(MailHelper.MailInfoField.Subject),
                TenantKey = settings.TenantKey?.ToString(),
                Password = Info(MailHelper.MailInfoField.ArchivePassword),
                Attachments = List(MailHelper.MailInfoField.CompressedAttachments)
                    .Select(name => new ServerHelper.AuditRecord.Attachment { FileName = name, CompressedByClient = true })
                    .Concat(List(MailHelper.MailInfoField.SkippedAttachments).Select(name => new ServerHelper.AuditRecord.Attachment { FileName = name }))
                    .ToArray(),
                AttachmentsArchivingMode = settings.AttachmentsArchivingMode.ToString(),
                AttachmentsArchivingChoice = Info(MailHelper.MailInfoField.AttachmentsArchivingChoice),
                EmailEncryptChoice = Info(MailHelper.MailInfoField.EmailEncryptChoice),
                AttachmentsDeliveryTransportType = settings.AttachmentsDeliveryTransportType.ToString(),
                SftpUrl = Info(MailHelper.MailInfoField.SftpLink),
                PasswordEmailSendFromSpecialAddress = settings.PasswordEmailSendFromSpecialAddress,
                CreatedAt = DateTime.UtcNow,
                IdNumberDetectionStatus = Info(MailHelper.MailInfoField.IdNumberDetectionStatus),
                EmailEncryptionLookupId = Info(MailHelper.MailInfoField.LookupID),
                SenderCulture = CultureInfo.CurrentCulture.Name
            };
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
    }

    internal static class SendingStages
    {
        /// <summary>Runs the next stage, unless the last one gave back no context because the user cancelled.</summary>
        internal static IOperationResult<MailHelper.MailProcessingContext> Then(this IOperationResult<MailHelper.MailProcessingContext> source, Func<MailHelper.MailProcessingContext, IOperationResult<MailHelper.MailProcessingContext>> stage)
            => source.Bind(context => context == null ? OperationResult.Error<MailHelper.MailProcessingContext>(ThisAddIn.CancelledByUser) : stage(context));
    }
}
