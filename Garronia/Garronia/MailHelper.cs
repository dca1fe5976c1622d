/*
 * Drives the handling of an outgoing Outlook item through a chain of steps that share one
 * MailProcessingContext. Each step returns IOperationResult so it can be joined with Bind: it
 * reads or changes the item, stores strings under MailInfoField keys, and appends a marker to
 * ActionsApplied when it changed something. Steps depend on what earlier steps stored. LocalID,
 * set at creation, names the temporary folder, and the To/Cc/Bcc text gathered by
 * CollectRecipientsInfo feeds address translation, encryption and the follow-up emails.
 * Attachments can be zipped with a password and then attached or uploaded over SFTP, and the body
 * can be replaced by an encrypted attachment that DecryptEmailBody later restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Garronia.Shared;
using Garronia.Shared.EmailComposing;
using Garronia.Shared.Models.Enums;
using Exception = System.Exception;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Newtonsoft.Json;
using NLog;
using System.Threading.Tasks;

namespace Garronia
{
    public static class MailHelper
    {
        /// <summary>
        /// NLog logger for this class; in the code here it only writes Debug traces from
        /// CompressAttachments.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cache from a recipient's Address string to the SMTP address that GetCurrentAddress
        /// resolved for it. It is static, so every caller shares it for the life of the process,
        /// and nothing here removes entries, so a resolved value is reused on every later lookup of
        /// the same Address.
        /// </summary>
        private static Dictionary<string, string> _addressSmtpDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Text that GetUniquePath puts between a file's base name and its counter when a name is
        /// already taken, so "report.pdf" becomes "report [renamed by Garronia] (1).pdf".
        /// </summary>
        private const string FileRenamingNotice = "[renamed by Garronia]";
        /// <summary>
        /// Attachment name that EncryptEmailBody writes the encrypted body under; Decryptable and
        /// GetEncodedAttachments look for it by exact, case-sensitive comparison.
        /// </summary>
        private const string FileNameEncrypted = "message.pve";
        /// <summary>
        /// Attachment name of the JSON settings file that goes with the encrypted body; it is
        /// matched the same exact way as FileNameEncrypted.
        /// </summary>
        private const string FileNameSettings = "settings.pvs";
        /// <summary>
        /// Body text that EncryptEmailBody puts in place of the real body once the encrypted copy
        /// has been attached.
        /// </summary>
        public const string BodyForEncryptedMessage = @"The mail has been encrypted and attached as message.pve";


        /// <summary>
        /// Outcome of the thirteen-digit search, stored with ToString under
        /// MailInfoField.IdNumberDetectionStatus; Skipped means no search ran because there was no
        /// item or UseBccEmail was off.
        /// </summary>
        public enum IdNumberDetectionStatus
        {
            Skipped,
            NotFound,
            Found
        }

        /// <summary>
        /// Markers appended to ActionsApplied by a step after it has actually changed or sent
        /// something, so a caller can see which steps took effect. SendSftpLinkEmail records the
        /// SendSmtpLinkEmail value.
        /// </summary>
        public enum ProcessingAction
        {
            CollectSenderInfo,
            CollectContentInfo,
            TranslateRecipientsInfo,
            CollectRecipientsInfo,
            CompressAttachments,
            StoreMailItem,
            SendPasswordEmail,
            CheckForId,
            SendSmtpLinkEmail,
            EncryptEmail,
            DecryptEmail
        }

        /// <summary>
        /// Keys of MailProcessingContext.MailInfo. Every value is kept as a string: enum values
        /// through ToString, and name or address lists joined with ';'.
        /// </summary>
        public enum MailInfoField
        {
            From,
            FromPath,
            To,
            Cc,
            Bcc,
            Subject,
            Recipients,
            SentOn,
            CompressedAttachments,
            SkippedAttachments,
            ArchivePassword,
            IdNumberDetectionStatus,
            SftpLink,
            LocalID,
            EncryptedFileName,
            AttachmentsArchivingChoice,
            EmailEncryptChoice,
            LookupID
        }

        /// <summary>
        /// Mutable state carried through the step chain. Each step changes this one instance and
        /// returns it, so a later step sees all values stored by earlier ones.
        /// </summary>
        public class MailProcessingContext
        {
            /// <summary>
            /// Filled in order by the steps that took effect; a step that finds nothing to do adds
            /// nothing.
            /// </summary>
            public List<ProcessingAction> ActionsApplied { get; set; }

            /// <summary>
            /// The item being processed; the steps reach its fields through extension methods such
            /// as GetTo, GetBody and AddAttachments.
            /// </summary>
            public ItemEvents_10_Event OutlookItem { get; set; }

            /// <summary>
            /// Used to create the separate password and SFTP link emails and to find the account
            /// they are sent from.
            /// </summary>
            public Application OutlookApp { get; set; }

            /// <summary>
            /// Tenant options that decide which steps act: whitelist, archiving mode, encryption
            /// mode, Bcc detection and email templates.
            /// </summary>
            public SettingsHelper.TenantSettings TenantSettings { get; set; }

            /// <summary>
            /// Values gathered by the steps. A key is absent until some step writes it, and several
            /// steps check ContainsKey to decide whether to act.
            /// </summary>
            public Dictionary<MailInfoField, string> MailInfo { get; set; }

            /// <summary>
            /// Starts with an empty MailInfo and ActionsApplied. LocalID is not set here, so
            /// contexts built directly lack the key that CompressAttachments and EncryptEmailBody
            /// read with the indexer.
            /// </summary>
            public MailProcessingContext(ItemEvents_10_Event outlookItem, Application outlookApp, SettingsHelper.TenantSettings tenantSettings)
            {
                OutlookItem = outlookItem;
                OutlookApp = outlookApp;
                TenantSettings = tenantSettings;
                MailInfo = new Dictionary<MailInfoField, string>();
                ActionsApplied = new List<ProcessingAction>();
            }
        }

        /// <summary>
        /// Entry point of the chain, written as an extension on the tenant settings. It stores a
        /// new GUID string as LocalID; CompressAttachments later parses it back with Guid.Parse, so
        /// the value must stay a valid GUID string. As written, this method returns only a success
        /// result.
        /// </summary>
        public static IOperationResult<MailProcessingContext> CreateMailProcessingContext(
            this SettingsHelper.TenantSettings tenantSettings,
            ItemEvents_10_Event outlookItem,
            Application outlookApp)
        {

            return OperationResult.Success(new MailProcessingContext(outlookItem, outlookApp, tenantSettings)
            {
                MailInfo =
                {
                    [MailInfoField.LocalID] = Guid.NewGuid().ToString()
                }
            });
        }

        /// <summary>
        /// Replaces the display names stored in the To, Cc, Bcc and Recipients fields with SMTP
        /// addresses, using one array of the item's recipients taken up front so all four fields
        /// match against the same recipients. Each field is wrapped in a deferred Func and handed
        /// to OperationResult.All, whose per-field bools say whether that field was rewritten.
        /// CollectRecipientsInfo has to run first, or every field is absent and nothing changes.
        /// </summary>
        public static IOperationResult<MailProcessingContext> TranslateRecipientsInfo(this MailProcessingContext context)
        {
            return OperationResult
                .Try(() => context.OutlookItem.GetRecipients().Cast<Recipient>().ToArray())
                .Bind(recipients => OperationResult.All(new[]
                {
                    MailInfoField.To,
                    MailInfoField.Cc,
                    MailInfoField.Bcc,
                    MailInfoField.Recipients
                }.Select(field => (Func<IOperationResult<bool>>) (() => context.TranslateAddressesInfoField(field, recipients))))
                .Bind(translationsApplied =>
                {
                    // One rewritten field is enough to record the action. For example, with Cc and
                    // Bcc empty the results are true, false, false, true, so
                    // TranslateRecipientsInfo is added once.
                    if (translationsApplied.Any(applied => applied))
                    {
                        context.ActionsApplied.Add(ProcessingAction.TranslateRecipientsInfo);
                    }
                    return OperationResult.ToResult(context);
                }));
        }

        /// <summary>
        /// Stores two forms of the sender. From holds what GetSenderAddress returns, which is the
        /// sending account name for Exchange senders. FromPath holds the raw sender address, and
        /// the password and SFTP emails compare it with each account to pick the sending account.
        /// </summary>
        public static IOperationResult<MailProcessingContext> CollectSenderInfo(this MailProcessingContext context)
        {
            return GetSenderAddress(context.OutlookItem)
                .Bind(senderAddress => OperationResult.Try(() =>
                {
                    context.MailInfo[MailInfoField.From] = senderAddress;
                    context.MailInfo[MailInfoField.FromPath] = context.OutlookItem.GetSenderEmailAddress();
                    context.ActionsApplied.Add(ProcessingAction.CollectSenderInfo);
                    return context;
                }));
        }

        public static IOperationResult<MailProcessingContext> CollectContentInfo(this MailProcessingContext context)
        {
            return OperationResult.Try(() =>
            {
                context.MailInfo[MailInfoField.Subject] = context.OutlookItem.GetSubject();
                // SentOn is the time this step runs, in UTC, formatted with the current UI
                // culture. It is not a time taken from Outlook. It only serves as placeholder text
                // in the subjects and bodies of the follow-up emails.
                context.MailInfo[MailInfoField.SentOn] = DateTime.UtcNow.ToString(CultureInfo.CurrentUICulture);
                context.ActionsApplied.Add(ProcessingAction.CollectContentInfo);
                return context;
            });
        }

        public static IOperationResult<MailProcessingContext> CollectRecipientsInfo(this MailProcessingContext context)
        {
            return OperationResult.Try(() =>
            {
                // To, Cc and Bcc keep the item's own display strings, which may hold names rather
                // than addresses; TranslateRecipientsInfo can later turn them into SMTP addresses.
                context.MailInfo[MailInfoField.To] = context.OutlookItem.GetTo();
                context.MailInfo[MailInfoField.Cc] = context.OutlookItem.GetCC();
                context.MailInfo[MailInfoField.Bcc] = context.OutlookItem.GetBCC();
                // Recipients lists every recipient's Name, joined with ';' whatever its type, so a
                // Bcc recipient also appears here.
                context.MailInfo[MailInfoField.Recipients] = string.Join(";", context.OutlookItem.GetRecipients().Cast<Recipient>()
                    .Select(x => x.Name));
                context.ActionsApplied.Add(ProcessingAction.CollectRecipientsInfo);
                return context;
            });
        }

        /// <summary>
        /// Blocks sending when any recipient's domain is not covered by the tenant whitelist. The
        /// check is skipped when the whitelist is off, null or empty. Otherwise each non-empty ';'
        /// entry of To, Bcc and Cc is lowercased, turned into an SMTP address where possible, cut
        /// down to its domain labels and compared with every whitelist entry. Rejected entries are
        /// shown in a warning box and the method returns an error, which ends the Bind chain. Any
        /// exception becomes an error result that carries its message.
        /// </summary>
        public static IOperationResult<MailProcessingContext> CheckDomainsWhiteList(this MailProcessingContext context)
        {
            try
            {
                if (!context.TenantSettings.UseDomainsWhiteList ||
                    context.TenantSettings.DomainsWhiteList == null ||
                    context.TenantSettings.DomainsWhiteList.Length == 0) { return OperationResult.ToResult(context); }

                // Entries come from Outlook's display strings, so a name such as "Ann Lee" stays
                // an entry of its own and is matched to a recipient below.
                var emailsInString = context.OutlookItem.GetTo() + ";" +
                    context.OutlookItem.GetBCC() + ";" + context.OutlookItem.GetCC();

                var emailsList = emailsInString.ToLower().Split(';')
                    .Where(x => x != "")
                    .ToArray();

                List<string> falseDomains = new List<string>();
                var recipients = context.OutlookItem.GetRecipients().Cast<Recipient>().ToArray();

                foreach (var email in emailsList)
                {
                    // The fields hold what Outlook shows, often display names: each one's recipient gives its SMTP address.
                    var address = GetRecipientAddress(context, email, recipients).Match(x => x.ToLower(), _ => email, _ => email);
                    String[] domain = address.Trim().Split('@').Last().Split('.');
                    Boolean result = context.TenantSettings.DomainsWhiteList.Any(x => IsDomainAllowed(x, domain));
                    if (!result)
                    {
                        // The original entry, not the resolved address, is listed, so the warning
                        // shows what the user typed.
                        falseDomains.Add(email);
                    }

                }

                if (falseDomains.Count > 0)
                {
                    // The message box appears before the error is returned, so the user sees which
                    // entries were rejected while the chain stops with a fixed error text.
                    MessageBox.Show(string.Join(", ", falseDomains.ToArray()) + " are not allowed.", "Email are not allowed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return OperationResult.Error<MailProcessingContext>("Current domain is not in white list");
                }
                return OperationResult.ToResult(context);
            }
            catch (Exception e)
            {
                return OperationResult.Error<MailProcessingContext>(e.Message);
            }
        }

        /// <summary>
        /// Checks whether whiteDomain is a whole-label suffix of the domain by comparing both lists
        /// in reverse. "example.com" against ["mail","example","com"] compares ["com","example"]
        /// with the first two reversed labels and matches. "badexample.com" fails because
        /// "badexample" is not equal to "example". A whitelist entry with more labels than the
        /// domain is rejected at once. Only the whitelist entry is trimmed and lowercased here,
        /// because the caller has already lowercased the address.
        /// </summary>
        private static bool IsDomainAllowed(String whiteDomain, string[] domain)
        {
            var whiteDomainReversed = whiteDomain.Trim().ToLower().Split('.').Reverse().ToArray();
            var domainReversed = domain.Reverse().ToArray();

            if (whiteDomainReversed.Length > domainReversed.Length) { return false; }

            return domainReversed.Take(whiteDomainReversed.Length).SequenceEqual(whiteDomainReversed);
        }

        /// <summary>
        /// Saves the item only while it has no EntryID, which is the case for an item not yet
        /// stored, and records the action only when it saved. An item that already has an ID is
        /// returned untouched.
        /// </summary>
        public static IOperationResult<MailProcessingContext> StoreMailItem(this MailProcessingContext context)
        {
            return OperationResult.Try(() =>
            {
                if (string.IsNullOrEmpty(context.OutlookItem.GetEntryId()))
                {
                    context.OutlookItem.SaveItem();
                    context.ActionsApplied.Add(ProcessingAction.StoreMailItem);
                }

                return context;
            });
        }

        /// <summary>
        /// Skips detection, marking it Skipped, when there is no item or the tenant has UseBccEmail
        /// off. Otherwise the body is searched first; on a find the attachments are not opened at
        /// all. Only when the body has no match does the attachment scan run. Its status result is
        /// dropped here, because that scan has already recorded status, Bcc and action on the
        /// context.
        /// </summary>
        public static IOperationResult<MailProcessingContext> CheckForId(this MailProcessingContext context)
        {
            if (context.OutlookItem == null || !context.TenantSettings.UseBccEmail)
            {
                context.MailInfo[MailInfoField.IdNumberDetectionStatus] = IdNumberDetectionStatus.Skipped.ToString();
                return OperationResult.ToResult(context);
            }

            return CheckForIdInMailBody(context)
                .Bind(resultInMailBody =>
                {
                    if (resultInMailBody == IdNumberDetectionStatus.Found)
                    {
                        return OperationResult.ToResult(context);
                    }
                    return CheckForIdInAttachments(context).Bind(_ => OperationResult.ToResult(context));
                   
                });
        }

        /// <summary>
        /// Moves the plain body into an encrypted attachment when the tenant mode asks for it. The
        /// choice stored under EmailEncryptChoice records whether the system or the user decided.
        /// In AskEncrypt mode the static UserEncryptionAsk.UserChooseMail flag decides. The body is
        /// encrypted, and a lookup ID is then requested for the key and the recipient list. To, Cc
        /// and Bcc are read with the indexer, so CollectRecipientsInfo must have run first.
        /// </summary>
        public static async Task<IOperationResult<MailProcessingContext>> EncryptEmailBody(this MailProcessingContext context)
        {
            if (context.OutlookItem == null || context.TenantSettings.EmailEncryptionMode == EmailEncryptionMode.NotEncrypt)
            {
                // Recording NotEncryptSystemChoice here means every path leaves EmailEncryptChoice
                // set, so later readers always find the key.
                context.MailInfo[MailInfoField.EmailEncryptChoice] = EncryptingChoice.NotEncryptSystemChoice.ToString();
                return OperationResult.ToResult(context);
            }

            context.MailInfo[MailInfoField.EmailEncryptChoice] = EncryptingChoice.EncryptSystemChoice.ToString();

            if (context.TenantSettings.EmailEncryptionMode == EmailEncryptionMode.AskEncrypt)
            {
                // UserChooseMail is only read here, not set, so whatever the user answered before
                // this call decides the outcome.
                if (!UserEncryptionAsk.UserChooseMail)
                {
                    context.MailInfo[MailInfoField.EmailEncryptChoice] = EncryptingChoice.NotEncryptUserChoice.ToString();
                    return OperationResult.ToResult(context);
                }
                else
                {
                    context.MailInfo[MailInfoField.EmailEncryptChoice] = EncryptingChoice.EncryptUserChoice.ToString();
                }
            }

            return await EncryptionHelper.Encrypt(context.OutlookItem.GetBody())
                .BindAsync(async data =>
                {
                    var recipientsList = (context.MailInfo[MailInfoField.To] + ";" + context.MailInfo[MailInfoField.Cc] + ";" +
                                         context.MailInfo[MailInfoField.Bcc]).Split(';');

                    return await EncryptionHelper.GetLookupId(data.Key, recipientsList)
                        .BindAsync(postResult =>
                        {
                            return OperationResult.Try(() =>
                            {

                                // A missing result or Skip mode leaves the body unencrypted and
                                // returns the context, even though EmailEncryptChoice already says
                                // encrypt.
                                if (postResult == null || postResult.Mode == EncryptEmailMode.Skip)
                                {
                                    return context;
                                }

                                // Cancel yields null instead of the context, so nothing later in
                                // the chain receives a context to work on.
                                if (postResult.Mode == EncryptEmailMode.Cancel)
                                {
                                    return null;
                                }

                                var lookupId = postResult.LookupId;

                                var localId = context.MailInfo[MailInfoField.LocalID];

                                // Same folder name that CompressAttachments builds for this
                                // message, since both use "OutlookTemp_" plus LocalID; the
                                // recursive delete below removes the whole folder.
                                var tempFolderPath = Path.Combine(Path.GetTempPath(), "OutlookTemp_" + localId);

                                // Temporary folder exists
                                if (!Directory.Exists(tempFolderPath))
                                {
                                    Directory.CreateDirectory(tempFolderPath);
                                }

                                // The fixed names are what Decryptable and GetEncodedAttachments
                                // look for, so renaming these files would stop decryption from
                                // finding them.
                                var fileFullNameForEncryptedMail = Path.Combine(tempFolderPath, FileNameEncrypted);

                                File.WriteAllBytes(fileFullNameForEncryptedMail, data.EncryptedMessage);
                                // Stores the lookup ID and the original body format next to the
                                // encrypted bytes. DecryptEmailBody reads this JSON back as a
                                // PveContainer and takes Format and LookupId from it to get the
                                // key and restore the body in the same format.
                                PveSettings pveSettings = new PveSettings(lookupId)
                                {
                                    BodyFormat = context.OutlookItem.GetBodyFormat()
                                };
                                var fileFullNameForSettings = Path.Combine(tempFolderPath, FileNameSettings);
                                File.WriteAllText(fileFullNameForSettings, JsonConvert.SerializeObject(pveSettings));

                                // Both files are attached before the folder is deleted below, and
                                // the body is replaced only after both attachments are in place.
                                context.OutlookItem.AddAttachments(fileFullNameForEncryptedMail);
                                context.OutlookItem.AddAttachments(fileFullNameForSettings);

                                context.MailInfo[MailInfoField.LookupID] = lookupId.ToString();

                                context.OutlookItem.SetBody(BodyForEncryptedMessage);

                                Directory.Delete(tempFolderPath, true);
                                return context;
                            });
                        });
                });
        }

        /// <summary>
        /// Restores a received item's body from its encrypted attachment and reports true only when
        /// the body was actually changed. The two files are saved to a fresh temporary folder and
        /// read back, and the folder is then deleted. The key is fetched as a Base64 string using
        /// the stored lookup ID and the current user's address, then decoded and used to decrypt.
        /// An empty key, a null decryption result or a body that already equals the text gives
        /// false rather than an error.
        /// </summary>
        public static async Task<IOperationResult<bool>> DecryptEmailBody(OutlookItem mailItem, string currentAddress)
        {
            if (mailItem == null)
            {
                return OperationResult.Success(false);

            }

            return await OperationResult.TryAsync(async () =>
            {
                if (!GetEncodedAttachments(mailItem, out Attachment encodedAttachment, out Attachment encodedSettings))
                {
                    // Without both attachments the data carries Guid.Empty as lookup ID and no
                    // body or recipient; it still goes on to the key request below.
                    return new DecryptionData() { LookupId = Guid.Empty };
                }

                // A new GUID rather than the message's LocalID is used, because a received item
                // has no processing context.
                var localId = Guid.NewGuid();

                var tempFolderPath = Path.Combine(Path.GetTempPath(), $"OutlookTemp_{localId}");

                // Temporary folder exists
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }

                var fileName = GetFileNameOrNull(encodedAttachment);
                // The folder has just been created, so GetUniquePath only renames when the two
                // attachments would share a name.
                var fileFullName = GetUniquePath(Path.Combine(tempFolderPath, fileName));

                encodedAttachment.SaveAsFile(fileFullName);

                var settingsFileName = GetFileNameOrNull(encodedSettings);
                var settingsFileFullName = GetUniquePath(Path.Combine(tempFolderPath, settingsFileName));

                encodedSettings.SaveAsFile(settingsFileFullName);

                // The settings JSON is read from disk before the recursive delete, since both
                // files live in that folder.
                PveContainer container = JsonConvert.DeserializeObject<PveContainer>(File.ReadAllText(settingsFileFullName));

                var mailBody = File.ReadAllBytes(fileFullName);
                Directory.Delete(tempFolderPath, true);

                return new DecryptionData() { MailBody = mailBody, BodyFormat = container.Format, LookupId = container.LookupId, RecipientEmail = currentAddress};
            }).BindAsync(async dataForDecryption =>
            {
                return await EncryptionHelper.GetKey(dataForDecryption.LookupId, dataForDecryption.RecipientEmail)
                        .BindAsync(async keyString =>
                        {
                            if (dataForDecryption == null || string.IsNullOrEmpty(keyString))
                            {
                                return OperationResult.Success(false);
                            }

                            // Convert.FromBase64String throws on malformed text, which ends this
                            // branch as a failure rather than as false.
                            byte[] key = Convert.FromBase64String(keyString);

                            return await EncryptionHelper.Decrypt(dataForDecryption.MailBody,
                                    key)
                                .BindAsync(async decryptedMessage =>
                                {
                                    if (decryptedMessage == null)
                                    {
                                        return OperationResult.Success(false);
                                    }
                                    return ChangeMailBody(mailItem, decryptedMessage, dataForDecryption.BodyFormat);
                                });
                        });

            });
        }

        /// <summary>
        /// Decides whether the attachments are zipped and, if so, builds the password-protected
        /// archive and sends it either as an attachment or by SFTP upload. With no item or no
        /// attachments, or in NotArchive mode, it only records the choice and the name lists. In
        /// AskArchive mode the user's flag is checked only when at least one attachment passes the
        /// filter. The temporary folder is named by LocalID, and the archive password is also
        /// derived from LocalID. The ActionsApplied marker is added even when no archive was
        /// created.
        /// </summary>
        public static IOperationResult<MailProcessingContext> CompressAttachments(this MailProcessingContext context)
        {
            if (context.OutlookItem == null || context.OutlookItem.GetAttachments().Count == 0)
            {
                _logger.Debug($"CompressAttachments: context.MailItem == null || context.MailItem.Attachments.Count == 0 \n context.MailItem == null: {context.OutlookItem == null}");
                context.MailInfo[MailInfoField.AttachmentsArchivingChoice] = EncryptingChoice.NotEncryptSystemChoice.ToString();
                // Writing empty strings instead of leaving the keys out lets SendPasswordEmail and
                // GetIsAuditForConditionMet tell that this step ran.
                context.MailInfo[MailInfoField.CompressedAttachments] = string.Empty;
                context.MailInfo[MailInfoField.SkippedAttachments] = string.Empty;
                return OperationResult.ToResult(context);
            }

            context.MailInfo[MailInfoField.AttachmentsArchivingChoice] = EncryptingChoice.EncryptSystemChoice.ToString();

            _logger.Debug($"AttachmentsArchivingMode: {context.TenantSettings.AttachmentsArchivingMode}");

            if (context.TenantSettings.AttachmentsArchivingMode == AttachmentsArchivingMode.NotArchive)
            {
                context.MailInfo[MailInfoField.AttachmentsArchivingChoice] =
                    EncryptingChoice.NotEncryptSystemChoice.ToString();
                NotArchiveAllAttachments(context);
                return OperationResult.ToResult(context);
            }
            if (context.TenantSettings.AttachmentsArchivingMode ==
                AttachmentsArchivingMode.AskArchive)
            {
                // Counts only attachments stored by value that have a readable name and pass the
                // extension filter, which are the same tests the saving loop applies below.
                var numberOfFilesToCompress = 0;
                foreach (Attachment attachment in context.OutlookItem.GetAttachments())
                {
                    if (attachment.Type == OlAttachmentType.olByValue)
                    {
                        var fileName = GetFileNameOrNull(attachment);
                        if (fileName != null && IsAllowedToCompress(fileName, context.TenantSettings))
                        {
                            numberOfFilesToCompress++;
                        }
                    }
                }
                
                if (numberOfFilesToCompress > 0)
                {
                    if (!UserEncryptionAsk.UserChooseAttachments)
                    {
                        context.MailInfo[MailInfoField.AttachmentsArchivingChoice] = EncryptingChoice.NotEncryptUserChoice.ToString();
                        NotArchiveAllAttachments(context);
                        return OperationResult.ToResult(context);
                    }
                    else
                    {
                        context.MailInfo[MailInfoField.AttachmentsArchivingChoice] = EncryptingChoice.EncryptUserChoice.ToString();
                    }
                }
                else
                {
                    // With nothing to compress, this branch returns without writing
                    // CompressedAttachments or SkippedAttachments, so those keys stay absent and
                    // SendPasswordEmail does nothing.
                    context.MailInfo[MailInfoField.AttachmentsArchivingChoice] =
                        EncryptingChoice.NotEncryptSystemChoice.ToString();
                    _logger.Debug("Any attachments need to archive:  no");
                    return OperationResult.ToResult(context);
                }
            }

            return OperationResult.Try(() => {
                var attachmentsToArchive = new List<string>();
                var attachmentSkipped = new List<string>();
                var tempAttachmentsList = new List<string>();
                var localId = context.MailInfo[MailInfoField.LocalID];

                var tempFolderPath = Path.Combine(Path.GetTempPath(), "OutlookTemp_" + localId);

                // CreateDirectory does nothing when the folder exists, so a folder left from an
                // earlier step for the same LocalID is reused.
                Directory.CreateDirectory(tempFolderPath);

                //Save attachments to the temp folder
                foreach (Attachment attachment in context.OutlookItem.GetAttachments())
                {
                    if (attachment.Type == OlAttachmentType.olByValue)
                    {
                        var fileName = GetFileNameOrNull(attachment);
                        if (fileName != null)
                        {
                            if (IsAllowedToCompress(fileName, context.TenantSettings))
                            {
                                _logger.Debug("IsAllowedToCompress: " + fileName);
                                // Two attachments with the same name are both kept on disk: the
                                // second gets the renaming notice, while both entries in
                                // attachmentsToArchive keep the original name.
                                var fileFullName = GetUniquePath(Path.Combine(tempFolderPath, fileName));
                                attachment.SaveAsFile(fileFullName);
                                tempAttachmentsList.Add(fileFullName);
                                attachmentsToArchive.Add(fileName);
                            }
                            else
                            {
                                _logger.Debug("NotAllowedToCompress: " + fileName);
                                attachmentSkipped.Add(fileName);
                            }
                        }
                    }
                }
                // An anonymous object carries the folder, the parsed LocalID and the three lists
                // into the following Bind steps.
                return new
                {
                    TempFolderPath = tempFolderPath,
                    MailLocalId = Guid.Parse(localId),
                    FilePathList = tempAttachmentsList,
                    CompressedFileNamesList = attachmentsToArchive,
                    SkippedFileNamesList = attachmentSkipped
                };
            })
            .Bind(archiveData => ZipHelper.GetArchivePassword(archiveData.MailLocalId)
                .Bind(password => ZipHelper.CreateZipFile(
                    Path.Combine(archiveData.TempFolderPath,
                        string.Format(context.TenantSettings.ArchiveName, archiveData.MailLocalId)),
                    archiveData.FilePathList, password))
                .Bind(compressionResult => OperationResult.Try(() =>
                {
                    if (compressionResult.ArchiveCreated)
                    {
                        if (context.TenantSettings.AttachmentsDeliveryTransportType ==
                            AttachmentsDeliveryTransportType.Outlook)
                        {
                            context.OutlookItem.AddAttachments(compressionResult.ArchivePath);
                        }
                        else
                        {
                            // The loop repeats the upload for as long as the user answers No. Yes
                            // attaches the archive instead, and Cancel deletes the folder, clears
                            // both name lists and returns null, so the mail gets no context to
                            // continue with.
                            var retry = true;

                            do
                            {
                                var sftpLink = TryUploadToSftp(compressionResult.ArchivePath);

                                if (string.IsNullOrEmpty(sftpLink))
                                {
                                    var messageResult = MessageBox.Show(BuildSftpMessage(), @"SFTP Upload error",
                                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                                    if (messageResult == DialogResult.Cancel)
                                    {
                                        Directory.Delete(archiveData.TempFolderPath, true);
                                        context.MailInfo[MailInfoField.CompressedAttachments] =
                                            string.Empty;
                                        context.MailInfo[MailInfoField.SkippedAttachments] = string.Empty;
                                        retry = false;
                                        return null;
                                    }

                                    if (messageResult == DialogResult.Yes)
                                    {
                                        context.OutlookItem.AddAttachments(compressionResult.ArchivePath);
                                        retry = false;
                                    }
                                }
                                else
                                {
                                    // A successful upload stores only the link; nothing is
                                    // attached, and SendSftpLinkEmail later sends the link.
                                    context.MailInfo[MailInfoField.SftpLink] = sftpLink;
                                    retry = false;
                                }
                            } while (retry);
                        }

                        // Removes the original copies of every compressed attachment by name.
                        // Deleting at index idx moves the next attachment down into that slot, and
                        // the forward loop then skips it. Example: "a.pdf" at positions 1 and 2:
                        // the first pass deletes position 1, and the second copy moves to 1 while
                        // idx goes on to 2, so one copy remains. Since 1 is below 2, the pass
                        // repeats and deletes it. A pass that removes nothing stops the loop, so
                        // failed deletes do not repeat forever.
                        foreach (var attachmentName in archiveData.CompressedFileNamesList.Distinct())
                        {
                            int countBefore = 0;
                            int countAfter = 0;
                            do
                            {
                                countBefore = GetAttachmentsCount(context.OutlookItem, attachmentName);

                                for (var idx = 1;
                                    idx <= context.OutlookItem.GetAttachments().Count;
                                    idx++)
                                {
                                    if (GetFileNameOrNull(context.OutlookItem.GetAttachments()[idx]) ==
                                        attachmentName)
                                    {
                                        // A failed delete is ignored; the count comparison below
                                        // ends the retries when a pass makes no progress.
                                        try { context.OutlookItem.DeleteAttachments(idx); } catch { }
                                    }
                                }

                                countAfter = GetAttachmentsCount(context.OutlookItem, attachmentName);

                            } while (countAfter > 0 && countAfter < countBefore);
                        }

                        // The password is stored only when an archive was created;
                        // SendPasswordEmail requires this key.
                        context.MailInfo[MailInfoField.ArchivePassword] =
                            compressionResult.Password;
                    }

                    // The folder and everything in it is deleted whether or not the archive was
                    // created.
                    Directory.Delete(archiveData.TempFolderPath, true);

                    // The lists hold the attachments' original names and not the renamed paths on
                    // disk, so duplicates show up as repeated names.
                    context.MailInfo[MailInfoField.CompressedAttachments] =
                        string.Join(";", archiveData.CompressedFileNamesList);

                    _logger.Debug("CompressedAttachments: " + context.MailInfo[MailInfoField.CompressedAttachments]);

                    context.MailInfo[MailInfoField.SkippedAttachments] =
                        string.Join(";", archiveData.SkippedFileNamesList);

                    _logger.Debug("SkippedAttachments: " + context.MailInfo[MailInfoField.SkippedAttachments]);

                    context.ActionsApplied.Add(ProcessingAction.CompressAttachments);

                    return context;
                }))
            );
        }

        /// <summary>
        /// Tells whether the message should be audited. With AuditFor.All it is always yes. With
        /// WithAttachments, at least one compressed or skipped name must have been recorded;
        /// compressed "a.pdf;b.doc" and skipped "" give 2 + 0 &gt; 0, so the answer is true. Any
        /// other AuditFor value gives false. Blank segments are dropped before counting, so an
        /// empty string counts as none.
        /// </summary>
        public static IOperationResult<bool> GetIsAuditForConditionMet(this MailProcessingContext context)
        {
            return OperationResult.Try(() =>
            {
                if (context.TenantSettings.AuditFor == AuditFor.All)
                {
                    return true;
                }

                int compressed = context.MailInfo.ContainsKey(MailInfoField.CompressedAttachments) ? context.MailInfo[MailInfoField.CompressedAttachments].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length : 0;
                int skipped = context.MailInfo.ContainsKey(MailInfoField.SkippedAttachments) ? context.MailInfo[MailInfoField.SkippedAttachments].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length : 0;

                return context.TenantSettings.AuditFor == AuditFor.WithAttachments && compressed + skipped > 0;
            });
        }

        /// <summary>
        /// Sends the archive password in a separate email to the To recipients. Nothing is sent
        /// when an SFTP link exists, because the link email carries the password then. Nothing is
        /// sent either when no archive password was stored or when the tenant sends passwords from
        /// a special address. The sending account is the one whose current user address equals
        /// FromPath, ignoring case. When none matches, SendUsingAccount is left unset. Only To is
        /// copied, so Cc and Bcc recipients get no password.
        /// </summary>
        public static IOperationResult<MailProcessingContext> SendPasswordEmail(this MailProcessingContext context)
        {
            if (context.MailInfo.ContainsKey(MailInfoField.SftpLink) ||
                !context.MailInfo.ContainsKey(MailInfoField.CompressedAttachments) ||
                !context.MailInfo.ContainsKey(MailInfoField.ArchivePassword) ||
                context.TenantSettings.PasswordEmailSendFromSpecialAddress)
            {
                return OperationResult.ToResult(context);
            }

            return OperationResult.Try(() =>
            {
                var passwordEmail = (_MailItem)context.OutlookApp.CreateItem(OlItemType.olMailItem);
                var accounts = context.OutlookApp.Application.Session.Accounts;
                Account account = null;
                foreach (Account acc in accounts)
                {
                    if (string.Equals(acc.CurrentUser.Address, context.MailInfo[MailInfoField.FromPath],
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        account = acc;
                        break;
                    }
                }

                if (account != null)
                {
                    passwordEmail.SendUsingAccount = account;
                }

                // After TranslateRecipientsInfo this holds SMTP addresses; before it, it holds the
                // item's display string.
                passwordEmail.To = context.MailInfo[MailInfoField.To];
                passwordEmail.Subject = GetPasswordEmailSubject(context);

                var content = GetPasswordEmailContent(context);
                // The template format decides whether the text is put in HTMLBody or Body;
                // anything other than Html is treated as plain text.
                if (GetPasswordEmailFormat(context.TenantSettings) == OlBodyFormat.olFormatHTML)
                {
                    passwordEmail.HTMLBody = content;
                }
                else
                {
                    passwordEmail.Body = content;
                }


                // Send is called directly, so the password email goes out as soon as this step
                // runs, before the original message is sent.
                passwordEmail.Send();

                context.ActionsApplied.Add(ProcessingAction.SendPasswordEmail);

                return context;
            });
        }

        /// <summary>
        /// Sends the SFTP download link, together with the archive password, to the To recipients.
        /// It runs only when an upload stored a link and the tenant does not send from a special
        /// address. The sending account is chosen the same way as in SendPasswordEmail, and the
        /// action recorded is SendSmtpLinkEmail.
        /// </summary>
        public static IOperationResult<MailProcessingContext> SendSftpLinkEmail(this MailProcessingContext context)
        {
            if (!context.MailInfo.ContainsKey(MailInfoField.SftpLink) || context.TenantSettings.PasswordEmailSendFromSpecialAddress)
            {
                return OperationResult.ToResult(context);
            }

            return OperationResult.Try(() =>
            {
                var passwordEmail = (_MailItem)context.OutlookApp.CreateItem(OlItemType.olMailItem);
                var accounts = context.OutlookApp.Application.Session.Accounts;
                Account account = null;
                foreach (Account acc in accounts)
                {
                    if (string.Equals(acc.CurrentUser.Address, context.MailInfo[MailInfoField.FromPath],
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        account = acc;
                        break;
                    }
                }

                if (account != null)
                {
                    passwordEmail.SendUsingAccount = account;
                }

                passwordEmail.To = context.MailInfo[MailInfoField.To];
                passwordEmail.Subject = GetSftpLinkEmailSubject(context);

                var content = GetSftpLinkEmailContent(context);
                if (GetSftpLinkEmailFormat(context.TenantSettings) == OlBodyFormat.olFormatHTML)
                {
                    passwordEmail.HTMLBody = content;
                }
                else
                {
                    passwordEmail.Body = content;
                }

                passwordEmail.Send();

                context.ActionsApplied.Add(ProcessingAction.SendSmtpLinkEmail);

                return context;
            });
        }

        /// <summary>
        /// Saves each attachment stored by value that has a readable name into tempFolderPath and
        /// reads it as text, returning Found at the first file with a match. Later attachments are
        /// then not saved. The caller creates the folder and deletes it afterwards.
        /// </summary>
        private static IOperationResult<IdNumberDetectionStatus> CheckIdInAttachments(ItemEvents_10_Event outlookItem, string tempFolderPath)
        {
            return OperationResult.Try(() =>
            {
                foreach (Attachment attachment in outlookItem.GetAttachments())
                {
                    if (attachment.Type == OlAttachmentType.olByValue)
                    {
                        var fileName = GetFileNameOrNull(attachment);
                        if (fileName != null)
                        {
                            var fileFullName =
                                GetUniquePath(Path.Combine(tempFolderPath, fileName));
                            attachment.SaveAsFile(fileFullName);

                            if (IsIdContains(fileFullName))
                            {
                                return IdNumberDetectionStatus.Found;
                            }
                        }
                    }
                }
                return IdNumberDetectionStatus.NotFound;
            });
        }

        private static IOperationResult<bool> ContentIsId(ItemEvents_10_Event outlookItem)
        {
            // Reading the body inside Try turns a failing item access into an error result instead
            // of an exception.
            return OperationResult.Try(() => ContentIsId(outlookItem.GetBody()));
        }

        private static bool ContentIsId(string content)
        {
            // Matches any run of thirteen consecutive digits anywhere in the text, so a longer run
            // of digits also matches.
            Regex re = new Regex("[0-9]{13}");
            return re.IsMatch(content);
        }

        private static bool IsIdContains(string fileName)
        {
            // File.ReadAllText reads the whole saved attachment into memory before the search.
            var content = File.ReadAllText(fileName);
            return ContentIsId(content);
        }

        private static bool IsAllowedToCompress(string fileName, SettingsHelper.TenantSettings settings)
        {
            // With the filter on and a non-empty list, only listed extensions may be compressed.
            // Entries are trimmed and one leading dot is added after removing any existing dots,
            // so " .PDF" becomes ".PDF". That matches "scan.pdf" because case is ignored. A file
            // without an extension has an empty extension and matches no entry.
            if (settings.UseExtensionFilter && settings.ExtensionFilterList != null && settings.ExtensionFilterList.Length > 0)
            {
                var fileExtension = Path.GetExtension(fileName);
                return settings.ExtensionFilterList.Any(x =>
                    string.Equals(fileExtension, "." + x.Trim().TrimStart('.'),
                        StringComparison.InvariantCultureIgnoreCase));
            }

            // Filter off or list empty: every file may be compressed.
            return true;
        }

        /// <summary>
        /// Maps the tenant's password template format to an Outlook body format; Text and any
        /// unknown value both give plain text.
        /// </summary>
        private static OlBodyFormat GetPasswordEmailFormat(SettingsHelper.TenantSettings settings)
        {
            switch (settings.PasswordEmailTemplateFormat)
            {
                case EmailTemplateFormat.Html:
                    return OlBodyFormat.olFormatHTML;
                case EmailTemplateFormat.Text:
                    return OlBodyFormat.olFormatPlain;
                default:
                    return OlBodyFormat.olFormatPlain;
            }
        }

        private static OlBodyFormat GetSftpLinkEmailFormat(SettingsHelper.TenantSettings settings)
        {
            // Missing SFTP or template settings fall back to plain text instead of throwing.
            if (settings?.SftpSettings?.EmailTemplateSettings == null)
            {
                return OlBodyFormat.olFormatPlain;
            }

            switch (settings.SftpSettings.EmailTemplateSettings.EmailTemplateFormat)
            {
                case EmailTemplateFormat.Html:
                    return OlBodyFormat.olFormatHTML;
                case EmailTemplateFormat.Text:
                    return OlBodyFormat.olFormatPlain;
                default:
                    return OlBodyFormat.olFormatPlain;
            }
        }

        /// <summary>
        /// Any exception thrown while reading FileName becomes null. The callers skip null names,
        /// except NotArchiveAllAttachments, which lists them as empty entries.
        /// </summary>
        private static string GetFileNameOrNull(Attachment attachment)
        {
            try
            {
                return attachment.FileName;
            } catch (Exception)
            {
                return null;
            }
        }

        private static string TryUploadToSftp(string fileName)
        {
            // The caller treats a null or empty return as a failed upload and then asks the user
            // what to do.
            return SftpHelper.UploadFile(fileName);
        }

        private static int GetAttachmentsCount(ItemEvents_10_Event outlookItem, string attachmentName)
        {
            // Counts attachments whose readable name equals attachmentName exactly;
            // CompressAttachments compares the counts before and after a deletion pass.
            return outlookItem.GetAttachments().OfType<Attachment>().Count(x => GetFileNameOrNull(x) == attachmentName);
        }

        private static string GetPasswordEmailSubject(MailProcessingContext context)
        {
            // TryGetValue leaves a value null when its key was never stored, so a missing subject
            // or sender reaches the placeholders as null.
            context.MailInfo.TryGetValue(MailInfoField.Subject, out var subject);
            context.MailInfo.TryGetValue(MailInfoField.From, out var sender);
            context.MailInfo.TryGetValue(MailInfoField.SentOn, out var sentOn);

            var placeholders = new PasswordEmailSubjectPlaceholders(subject, sender, sentOn);

            var subjectTemplate = placeholders.DefaultTemplate;

            // The tenant template replaces the default only when UsePasswordEmailTemplate is set;
            // the placeholders are the same either way.
            if (context.TenantSettings.UsePasswordEmailTemplate)
            {
                subjectTemplate = context.TenantSettings.PasswordEmailSubjectTemplate;
            }

            return EmailFormatter.Format(subjectTemplate, placeholders);
        }

        private static string GetPasswordEmailContent(MailProcessingContext context)
        {
            context.MailInfo.TryGetValue(MailInfoField.SentOn, out var sendTime);
            context.MailInfo.TryGetValue(MailInfoField.ArchivePassword, out var archivePassword);
            context.MailInfo.TryGetValue(MailInfoField.From, out var from);
            context.MailInfo.TryGetValue(MailInfoField.CompressedAttachments, out var compressed);
            context.MailInfo.TryGetValue(MailInfoField.SkippedAttachments, out var skipped);
            // Joins the two lists while dropping empty ones, so compressed "a.pdf;b.doc" and
            // skipped "c.exe" give "a.pdf;b.doc;c.exe", and an empty skipped list adds no trailing
            // ';'.
            var attachments = string.Join(";", new[] { compressed, skipped }.Where(names => !string.IsNullOrEmpty(names)));

            var placeholders = new PasswordEmailBodyPlaceholders(from, archivePassword, sendTime, skipped, compressed, attachments);

            var bodyTemplate = placeholders.DefaultTemplate;

            if (context.TenantSettings.UsePasswordEmailTemplate)
            {
                bodyTemplate = context.TenantSettings.PasswordEmailTemplate;
            }
            return EmailFormatter.Format(bodyTemplate, placeholders);
        }

        private static string GetSftpLinkEmailSubject(MailProcessingContext context)
        {
            context.MailInfo.TryGetValue(MailInfoField.Subject, out var subject);
            context.MailInfo.TryGetValue(MailInfoField.From, out var sender);
            context.MailInfo.TryGetValue(MailInfoField.SentOn, out var sentOn);

            var placeholders = new SftpLinkEmailSubjectPlaceholders(subject, sender, sentOn);

            // Reads the SFTP template settings through the chain directly, so they have to be set
            // when an SFTP link email is built.
            var settings = context.TenantSettings.SftpSettings.EmailTemplateSettings;

            var subjectTemplate = placeholders.DefaultTemplate;

            if (settings.UseEmailTemplate)
            {
                subjectTemplate = settings.EmailSubjectTemplate;
            }

            return EmailFormatter.Format(subjectTemplate, placeholders);
        }

        private static string GetSftpLinkEmailContent(MailProcessingContext context)
        {
            context.MailInfo.TryGetValue(MailInfoField.SftpLink, out var sftpLink);
            context.MailInfo.TryGetValue(MailInfoField.ArchivePassword, out var archivePassword);
            context.MailInfo.TryGetValue(MailInfoField.SentOn, out var sendTime);
            context.MailInfo.TryGetValue(MailInfoField.From, out var from);
            context.MailInfo.TryGetValue(MailInfoField.CompressedAttachments, out var compressed);
            context.MailInfo.TryGetValue(MailInfoField.SkippedAttachments, out var skipped);
            var attachments = string.Join(";", new[] { compressed, skipped }.Where(names => !string.IsNullOrEmpty(names)));

            var settings = context.TenantSettings.SftpSettings.EmailTemplateSettings;

            // The template format is passed in, so the placeholders can depend on whether the body
            // will be HTML or plain text.
            var placeholders = new SftpLinkEmailBodyPlaceholders(from, archivePassword, sftpLink,
                sendTime, skipped, compressed, attachments, settings.EmailTemplateFormat);

            var bodyTemplate = placeholders.DefaultTemplate;

            if (settings.UseEmailTemplate)
            {
                bodyTemplate = settings.EmailTemplate;
            }
            return EmailFormatter.Format(bodyTemplate, placeholders);
        }

        /// <summary>
        /// Returns path unchanged when no file exists there. Otherwise it tries numbered names
        /// built from the original path each time, so suffixes never pile up. "report.pdf" becomes
        /// "report [renamed by Garronia] (1).pdf", then "(2)", and so on, until a free name is
        /// found.
        /// </summary>
        private static string GetUniquePath(string path)
        {
            string basePath = path;
            var index = 1;
            while (File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(basePath), string.Format("{0} {1} ({2}){3}",
                    Path.GetFileNameWithoutExtension(basePath),
                    FileRenamingNotice,
                    index,
                    Path.GetExtension(basePath)));
                index++;
            }

            return path;
        }

        /// <summary>
        /// For an "EX" sender type, compared without case, the sending account's name is used in
        /// place of the Exchange-style sender address. For other types the sender address is used
        /// with every single quote removed.
        /// </summary>
        private static IOperationResult<string> GetSenderAddress(ItemEvents_10_Event oItem)
        {
            return OperationResult.Try(() =>
            {
                string senderAddress;
                if (oItem.GetSenderEmailType().ToLower() == "ex")
                {
                    senderAddress = oItem.GetSendUsingAccountName();
                }
                else
                {
                    senderAddress = oItem.GetSenderEmailAddress().Replace("'", "");
                }

                return senderAddress;
            });
        }

        /// <summary>
        /// Finds the first recipient whose trimmed Name equals the trimmed entry, ignoring case,
        /// and reads the property that the constant names through its PropertyAccessor. When no
        /// recipient matches, Array.Find returns null, and the second Try fails because
        /// PropertyAccessor is read on null.
        /// </summary>
        private static IOperationResult<string> GetRecipientAddress(MailProcessingContext context, string recipientEntry, Recipient[] objRecipients)
        {
            return OperationResult.Try(() => Array.Find(objRecipients,
                        rec => string.Equals(rec.Name.Trim(), recipientEntry.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                .Bind(recipient => OperationResult.Try(() =>
                {
                    const string pidTagPrimarySmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
                    PropertyAccessor pa = recipient.PropertyAccessor;
                    return pa.GetProperty(pidTagPrimarySmtpAddress)
                        .ToString();
                }));
        }



        /// <summary>
        /// Rewrites one ';'-separated field with the SMTP address of each entry. It returns false,
        /// leaving the field unchanged, when the key is absent or blank. Entries are looked up one
        /// by one through OperationResult.All, and the joined result is written only from inside
        /// Bind, so the field changes only on All's success path.
        /// </summary>
        private static IOperationResult<bool> TranslateAddressesInfoField(this MailProcessingContext context, MailInfoField field, Recipient[] objRecipients)
        {
            if (!context.MailInfo.ContainsKey(field) || string.IsNullOrWhiteSpace(context.MailInfo[field]))
            {
                return OperationResult.Success(false);
            }

            return OperationResult.All(context.MailInfo[field].Split(';')
                    .Select(recipientEntry => (Func<IOperationResult<string>>)(() =>
                        GetRecipientAddress(context, recipientEntry, objRecipients))))
                .Bind(translatedAddresses =>
                {
                    context.MailInfo[field] = string.Join(";", translatedAddresses);
                    return OperationResult.Success(true);
                });
        }

        /// <summary>
        /// Button texts match the loop in CompressAttachments: Yes attaches the archive, No retries
        /// the upload, and Cancel aborts and deletes the temporary files.
        /// </summary>
        private static string BuildSftpMessage()
        {
            var strMessage = new StringBuilder();
            strMessage.AppendLine(
                "An error occurred during the files uploading to the SFTP server. (Please contact your administrator for support)");
            strMessage.AppendLine("Do you want to send the files in attachments via Outlook?");
            strMessage.AppendLine();
            strMessage.AppendLine("Press \"Yes\" to send the files in attachments via Outlook.");
            strMessage.AppendLine("Press \"No\" to try uploading the files to the SFTP server again.");
            strMessage.AppendLine("Press \"Cancel\" to cancel the email sending.");
            return strMessage.ToString();
        }

        /// <summary>
        /// Lists every attachment as skipped, including ones not stored by value, with no extension
        /// filtering. An unreadable name comes back as null and string.Join turns it into an empty
        /// segment.
        /// </summary>
        private static void NotArchiveAllAttachments(this MailProcessingContext context)
        {
            var skippedAttachmentsList = new List<string>();
            foreach (Attachment attachment in context.OutlookItem.GetAttachments())
                skippedAttachmentsList.Add(GetFileNameOrNull(attachment));

            context.MailInfo[MailInfoField.CompressedAttachments] = string.Empty;
            context.MailInfo[MailInfoField.SkippedAttachments] = string.Join(";", skippedAttachmentsList);
        }

        private static IOperationResult<IdNumberDetectionStatus> CheckForIdInAttachments(this MailProcessingContext context)
        {
            // Uses its own GUID folder rather than the LocalID folder, so the saved files cannot
            // collide with the files CompressAttachments saves.
            var localGuid = Guid.NewGuid();
            var tempFolderPath = Path.Combine(Path.GetTempPath(), string.Format(@"OutlookTemp_{0}", localGuid));

            // Temporary folder exists
            Directory.CreateDirectory(tempFolderPath);

            return CheckIdInAttachments(context.OutlookItem, tempFolderPath)
                .Bind(idDetectionResultInAttachments =>
                {
                    return OperationResult.Try(() =>
                    {
                        switch (idDetectionResultInAttachments)
                        {
                            // On a find, the tenant's Bcc addresses are set on the item and
                            // recipients are resolved again. The same joined string is stored as
                            // MailInfo Bcc, so later steps see the new Bcc line.
                            case IdNumberDetectionStatus.Found:
                                context.MailInfo[MailInfoField.IdNumberDetectionStatus] =
                                    IdNumberDetectionStatus.Found.ToString();

                                if (context.TenantSettings.BccEmailAddresses != null && context.TenantSettings
                                        .BccEmailAddresses
                                        .Any())
                                {
                                    var bcc = string.Join(";", context.TenantSettings.BccEmailAddresses);

                                    context.OutlookItem.SetBCC(bcc);
                                    context.OutlookItem.ResolveRecipients();

                                    context.MailInfo[MailInfoField.Bcc] = bcc;
                                }

                                context.ActionsApplied.Add(ProcessingAction.CheckForId);

                                break;

                        }

                        // Written for every outcome, which also covers NotFound, since the switch
                        // only handles Found.
                        context.MailInfo[MailInfoField.IdNumberDetectionStatus] =
                            idDetectionResultInAttachments.ToString();
                        // The folder is deleted once the scan has finished, whatever it found.
                        Directory.Delete(tempFolderPath, true);

                        return idDetectionResultInAttachments;
                    });
                });
        }

        /// <summary>
        /// Searches the body for thirteen digits and, on a find, applies the same Bcc addition and
        /// action as the attachment check. On NotFound no status is written here, because
        /// CheckForId then scans the attachments, and that scan writes the status.
        /// </summary>
        private static IOperationResult<IdNumberDetectionStatus> CheckForIdInMailBody(this MailProcessingContext context)
        {
            return ContentIsId(context.OutlookItem)
                .Bind(idDetectionResultInMailBody =>
                {
                    return OperationResult.Try(() =>
                    {
                        if (idDetectionResultInMailBody)
                        {
                            context.MailInfo[MailInfoField.IdNumberDetectionStatus] =
                                IdNumberDetectionStatus.Found.ToString();

                            if (context.TenantSettings.BccEmailAddresses != null && context.TenantSettings
                                    .BccEmailAddresses
                                    .Any())
                            {
                                var bcc = string.Join(";", context.TenantSettings.BccEmailAddresses);

                                context.OutlookItem.SetBCC(bcc);
                                context.OutlookItem.ResolveRecipients();

                                context.MailInfo[MailInfoField.Bcc] = bcc;
                            }

                            context.ActionsApplied.Add(ProcessingAction.CheckForId);
                        }

                        return idDetectionResultInMailBody ? IdNumberDetectionStatus.Found : IdNumberDetectionStatus.NotFound;
                    });
                });
        }

        /// <summary>
        /// True only when the item has attachments named exactly like the encrypted body and its
        /// settings file. Outlook attachment collections start at index 1, hence the loop bounds.
        /// It checks the same thing as GetEncodedAttachments without returning the attachments.
        /// </summary>
        public static bool Decryptable(OutlookItem item)
        {
            Attachment encodedAttachment = null;
            Attachment encodedSettings = null;

            for (int i = 1; i <= item.Attachments.Count; ++i)
            {
                var name = GetFileNameOrNull(item.Attachments[i]);
                if (name == FileNameEncrypted)
                {
                    encodedAttachment = item.Attachments[i];
                }
                if (name == FileNameSettings)
                {
                    encodedSettings = item.Attachments[i];
                }
            }
            return encodedAttachment != null && encodedSettings != null;
        }

        /// <summary>
        /// Returns the two attachments DecryptEmailBody needs and whether both were found; when
        /// several share a name, the one with the highest index is kept.
        /// </summary>
        public static bool GetEncodedAttachments(OutlookItem item, out Attachment encodedAttachment, out Attachment encodedSettings)
        {
            encodedAttachment = null;
            encodedSettings = null;

            for (int i = 1; i <= item.Attachments.Count; ++i)
            {
                var name = GetFileNameOrNull(item.Attachments[i]);
                if (name == FileNameEncrypted)
                {
                    encodedAttachment = item.Attachments[i];
                }
                if (name == FileNameSettings)
                {
                    encodedSettings = item.Attachments[i];
                }
            }
            return encodedAttachment != null && encodedSettings != null;
        }

        /// <summary>
        /// Writes the decrypted text into the body property for bodyFormat and returns true only
        /// when the text differs from what was there, so a second run over an already restored item
        /// gives false. Unspecified is treated as plain text; any other format changes nothing and
        /// returns false.
        /// </summary>
        private static IOperationResult<bool> ChangeMailBody(OutlookItem mailItem, string text, OlBodyFormat bodyFormat)
        {
            return OperationResult.Try(() => {
                switch (bodyFormat)
                {
                    case OlBodyFormat.olFormatHTML:
                        if (mailItem.HtmlBody != text)
                        {
                            mailItem.HtmlBody = text;
                            return true;
                        }
                        break;
                    case OlBodyFormat.olFormatRichText:
                        if (mailItem.RtfBody != text)
                        {
                            mailItem.RtfBody = text;
                            return true;
                        }
                        break;
                    case OlBodyFormat.olFormatUnspecified:
                    case OlBodyFormat.olFormatPlain:
                        if (mailItem.Body != text)
                        {
                            mailItem.Body = text;
                            return true;
                        }
                        break;
                }
                return false;
            });
        }

        /// <summary>
        /// Puts text into a new MailItem's body property chosen by bodyFormat and saves it as a
        /// .msg file at a fixed path, returning true once SaveAs returns.
        /// </summary>
        private static IOperationResult<bool> SaveMailBody(string text, OlBodyFormat bodyFormat)
        {
            return OperationResult.Try(() => {
                MailItem item = new MailItem();

                switch (bodyFormat)
                {
                    case OlBodyFormat.olFormatHTML:
                        item.HTMLBody = text;
                        break;
                    case OlBodyFormat.olFormatRichText:
                        item.RTFBody = text;
                        break;
                    case OlBodyFormat.olFormatUnspecified:
                    case OlBodyFormat.olFormatPlain:
                        item.Body = text;
                        break;
                }

                item.SaveAs(@"c:\@\mail.msg");
                return true;
            });
        }

        /// <summary>
        /// Gives the SMTP address for the current user, or an empty string for null. Results are
        /// cached by the recipient's Address. An Exchange ("ex") entry is resolved through its
        /// ExchangeUser's PrimarySmtpAddress. When there is no ExchangeUser, the property named by
        /// the constant is read from the AddressEntry instead. Any other address type is returned
        /// as it is. The result is cached even when empty, so a failed resolution is not retried.
        /// </summary>
        public static string GetCurrentAddress(Recipient currentUser)
        {
            if (currentUser == null)
            {
                return string.Empty;
            }
			var desiredAddress = currentUser.Address;
			// A cache hit skips the address entry checks entirely.
			if (_addressSmtpDictionary.ContainsKey(desiredAddress))
            {
                return _addressSmtpDictionary[desiredAddress];
            }

            string resolvedAddress;
            if (currentUser?.AddressEntry?.Type.ToLower() == "ex")
            {
                // If exchange address is returned - user is exchange user and we send email from his account
                if (currentUser.AddressEntry.GetExchangeUser() == null)
                {
                    const string pidTagPrimarySmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
                    PropertyAccessor pa = currentUser.AddressEntry.PropertyAccessor;
                    resolvedAddress = pa.GetProperty(pidTagPrimarySmtpAddress)
                        .ToString();
                }
                else
                {
                    resolvedAddress = currentUser?.AddressEntry.GetExchangeUser().PrimarySmtpAddress;
                }
            }
            else
            {
                resolvedAddress = desiredAddress;
            }

            // Stored under the original Address, so the next call for the same user returns this
            // value from the cache.
            _addressSmtpDictionary[desiredAddress] = resolvedAddress;

            return resolvedAddress;
        }


    }
}
