/*
 * Provides extension methods that read and change an Outlook item through its ItemEvents_10_Event
 * interface, whether it is a mail item or a meeting item. Each method tries MailItem first, then
 * MeetingItem, and forwards to the matching Outlook property or call. For any other type, getters
 * throw NotImplementedException naming the runtime type, while setters and actions do nothing.
 * Callers should therefore check IsValidItem first when the item may be of another kind. Where a
 * meeting item has no matching mail field, the helper returns null or a fixed value instead.
 */
using System;
using System.Linq;

using Microsoft.Office.Interop.Outlook;

namespace Garronia
{
    public static class OutlookItemHelper
    {
        /// <summary>
        /// Returns true only for mail and meeting items, the two types every other helper here
        /// handles; any other item returns false.
        /// </summary>
        public static bool IsValidItem(this ItemEvents_10_Event item)
        {
            if (item is MailItem)
                return true;
            if (item is MeetingItem)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the item's Outlook EntryID; any other type throws.
        /// </summary>
        public static string GetEntryId(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.EntryID;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.EntryID;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Saves through whichever interface matches; an item of any other type is left unsaved,
        /// with no error.
        /// </summary>
        public static void SaveItem(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.Save();
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                meeting.Save();
            }
        }

        /// <summary>
        /// For mail, this is Outlook's To text. For a meeting, every recipient's display name is
        /// joined with semicolons regardless of recipient type, so recipients X and Y give "X;Y".
        /// </summary>
        public static string GetTo(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.To;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return string.Join(";", meeting.Recipients.Cast<Recipient>().Select(x => x.Name));
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// For meetings this returns null instead of reading a CC field, so callers must accept
        /// null.
        /// </summary>
        public static string GetCC(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.CC;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return null;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// As with GetCC, meetings yield null.
        /// </summary>
        public static string GetBCC(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.BCC;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return null;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Unlike GetTo and GetCC, this returns the full Recipients collection for meetings as
        /// well.
        /// </summary>
        public static Recipients GetRecipients(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.Recipients;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.Recipients;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// ResolveAll reports whether every recipient resolved, but that result is discarded here,
        /// so unresolved names raise no error.
        /// </summary>
        public static void ResolveRecipients(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.Recipients.ResolveAll();
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                meeting.Recipients.ResolveAll();
            }
        }

        /// <summary>
        /// Only mail items get BCC; for meetings and any other type, the call does nothing and
        /// raises no error.
        /// </summary>
        public static void SetBCC(this ItemEvents_10_Event item, string bccAddresses)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.BCC = bccAddresses;
                return;
            }
        }

        /// <summary>
        /// Returns the plain-text Body of either type.
        /// </summary>
        public static string GetBody(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.Body;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.Body;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Writes the Body property; for any other item type, nothing changes.
        /// </summary>
        public static void SetBody(this ItemEvents_10_Event item, string newBody)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.Body = newBody;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                meeting.Body = newBody;
            }
        }

        /// <summary>
        /// Meetings are always reported as plain text without asking Outlook, so code that branches
        /// on the format treats their body as plain.
        /// </summary>
        public static OlBodyFormat GetBodyFormat(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.BodyFormat;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return OlBodyFormat.olFormatPlain;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Returns the subject of either type; any other type throws.
        /// </summary>
        public static string GetSubject(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.Subject;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.Subject;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Returns Outlook's address type string, such as "EX" for Exchange or "SMTP". Use it
        /// together with GetSenderEmailAddress to know how to read that address.
        /// </summary>
        public static string GetSenderEmailType(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.SenderEmailType;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.SenderEmailType;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        public static string GetSenderEmailAddress(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.SenderEmailAddress;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.SenderEmailAddress;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Reads the DisplayName of the account the item will be sent from, for either type; null when none is set.
        /// </summary>
        public static string GetSendUsingAccountName(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.SendUsingAccount?.DisplayName;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.SendUsingAccount?.DisplayName;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Returns the Attachments collection of either type; any other type throws.
        /// </summary>
        public static Attachments GetAttachments(this ItemEvents_10_Event item)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                return mail.Attachments;
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                return meeting.Attachments;
            }
            throw new NotImplementedException($"Unexpected type - {item.GetType().Name}");
        }

        /// <summary>
        /// Adds the file at archivePath as an attachment. The three Type.Missing arguments leave
        /// the type, position and display name to Outlook's defaults, and other item types are left
        /// untouched.
        /// </summary>
        public static void AddAttachments(this ItemEvents_10_Event item, string archivePath)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.Attachments.Add(archivePath, Type.Missing, Type.Missing, Type.Missing);
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                meeting.Attachments.Add(archivePath, Type.Missing, Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// attachmentNumber follows Outlook's one-based indexing, so the first attachment is 1.
        /// Each deletion shifts later attachments down by one, so removing several means going from
        /// the highest number to the lowest.
        /// </summary>
        public static void DeleteAttachments(this ItemEvents_10_Event item, int attachmentNumber)
        {
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.Attachments[attachmentNumber].Delete();
            }
            var meeting = item as MeetingItem;
            if (meeting != null)
            {
                meeting.Attachments[attachmentNumber].Delete();
            }
        }
    }
}
