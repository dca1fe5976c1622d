/*
 * Fills email subject and body templates by swapping %name% tokens for values. Each placeholder
 * class maps the tokens in Placeholders to its constructor arguments and supplies a default
 * template. Format takes a caller's template and falls back to that default when the template is
 * null or whitespace. It then replaces each key in turn. The dictionary is built once in the
 * constructor, so one instance can fill any number of templates with the same values.
 */
using System;
using System.Text;

namespace Garronia.Shared.EmailComposing
{
    public class EmailFormatter
    {
        /// <summary>
        /// Replacement is literal and case-sensitive, so %Subject% in a template is left as
        /// written. A null value removes its token, because StringBuilder.Replace treats a null new
        /// value as empty. hasPlaceholders is read even when a template is given, so it must not be
        /// null. Each replacement works on the text left by the previous one.
        /// </summary>
        public static string Format(string template, IHasPlaceholdersValue hasPlaceholders)
        {
            if (string.IsNullOrWhiteSpace(template))
            {
                // Example: a blank subject with PasswordEmailSubjectPlaceholders("Q3 report", ...)
                // becomes "[%subject%] password", and then "[Q3 report] password".
                template = hasPlaceholders.DefaultTemplate;
            }

            var formattedText = new StringBuilder(template);
            foreach (var placeholderValue in hasPlaceholders.PlaceholdersValues)
            {
                // Every occurrence of the key is replaced, not only the first, and a key with no
                // occurrence leaves the text unchanged.
                formattedText.Replace(placeholderValue.Key, placeholderValue.Value);
            }

            return formattedText.ToString();
        }
    }

    public class PasswordEmailBodyPlaceholders : IHasPlaceholdersValue
    {
        /// <summary>
        /// The default body is only the password token, so without a template the whole body is the
        /// password value.
        /// </summary>
        public string DefaultTemplate { get; } = Placeholders.Password;

        public PasswordEmailBodyPlaceholders(
            string sender,
            string password,
            string sentTime,
            string notProtectedAttachments,
            string protectedAttachments,
            string allAttachments)
        {
            PlaceholdersValues = new System.Collections.Generic.Dictionary<string, string>
            {
                { Placeholders.Sender, sender },
                { Placeholders.Password, password },
                { Placeholders.SentTime, sentTime },
                { Placeholders.NotProtectedAttachments, notProtectedAttachments },
                { Placeholders.ProtectedAttachments, protectedAttachments },
                { Placeholders.AllAttachments, allAttachments }
            };
        }

        public System.Collections.Generic.Dictionary<string, string> PlaceholdersValues { get; }
    }

    public class PasswordEmailSubjectPlaceholders : IHasPlaceholdersValue
    {
        public string DefaultTemplate { get; } = $"[{Placeholders.Subject}] password";

        public PasswordEmailSubjectPlaceholders(
            string subject,
            string sender,
            string sentTime)
        {
            PlaceholdersValues = new System.Collections.Generic.Dictionary<string, string>
            {
                { Placeholders.Subject, subject },
                { Placeholders.Sender, sender },
                { Placeholders.SentTime, sentTime }
            };
        }

        public System.Collections.Generic.Dictionary<string, string> PlaceholdersValues { get; }
    }

    public class SftpLinkEmailBodyPlaceholders : IHasPlaceholdersValue
    {
        public SftpLinkEmailBodyPlaceholders(
            string sender,
            string password,
            string attachmentsUrl,
            string sentTime,
            string notProtectedAttachments,
            string protectedAttachments,
            string allAttachments,
            Garronia.Shared.Models.Enums.EmailTemplateFormat emailTemplateFormat)
        {
            PlaceholdersValues = new System.Collections.Generic.Dictionary<string, string>
            {
                { Placeholders.Sender, sender },
                { Placeholders.Password, password },
                { Placeholders.AttachmentsUrl, attachmentsUrl },
                { Placeholders.SentTime, sentTime },
                { Placeholders.NotProtectedAttachments, notProtectedAttachments },
                { Placeholders.ProtectedAttachments, protectedAttachments },
                { Placeholders.AllAttachments, allAttachments }
            };

            // Field initializers run before this body, so both default templates already exist
            // here. Any format other than Html, Text included, keeps the plain-text default.
            DefaultTemplate = _textDefaultTemplate;
            if (emailTemplateFormat == Garronia.Shared.Models.Enums.EmailTemplateFormat.Html)
            {
                DefaultTemplate = _htmlDefaultTemplate;
            }
        }

        public System.Collections.Generic.Dictionary<string, string> PlaceholdersValues { get; }
        /// <summary>
        /// Unlike the other placeholder classes, this has a public setter, so the fallback can be
        /// replaced after construction.
        /// </summary>
        public string DefaultTemplate { get; set; }

        private readonly string _textDefaultTemplate = $"Link: {Placeholders.AttachmentsUrl}{Environment.NewLine}Password: {Placeholders.Password}";
        /// <summary>
        /// The URL token appears in both the href and the link text, so Format fills both with the
        /// same value.
        /// </summary>
        private readonly string _htmlDefaultTemplate = $"<b>Link:</b> <a href=\"{Placeholders.AttachmentsUrl}\">{Placeholders.AttachmentsUrl}</a><br><b>Password:</b> {Placeholders.Password}";
    }

    public class SftpLinkEmailSubjectPlaceholders : IHasPlaceholdersValue
    {
        public string DefaultTemplate { get; } = $"[{Placeholders.Subject}] SFTP link";

        public SftpLinkEmailSubjectPlaceholders(
            string subject,
            string sender,
            string sentTime)
        {
            PlaceholdersValues = new System.Collections.Generic.Dictionary<string, string>
            {
                { Placeholders.Subject, subject },
                { Placeholders.Sender, sender },
                { Placeholders.SentTime, sentTime }
            };
        }

        public System.Collections.Generic.Dictionary<string, string> PlaceholdersValues { get; }
    }

    public interface IHasPlaceholdersValue
    {
        /// <summary>
        /// Maps each token, as written in a template, to the text that replaces it.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> PlaceholdersValues { get; }
        /// <summary>
        /// Format reads this only when the template it is given is null or whitespace.
        /// </summary>
        string DefaultTemplate { get; }
    }

    /// <summary>
    /// Every token is lowercase and wrapped in percent signs, and Format matches exactly, so
    /// templates must use these forms.
    /// </summary>
    public static class Placeholders
    {
        public const string Subject = "%subject%";
        public const string Sender = "%sender%";
        public const string SentTime = "%senttime%";
        public const string Password = "%password%";
        public const string AttachmentsUrl = "%attachmentsurl%";
        public const string NotProtectedAttachments = "%notprotectedattachments%";
        public const string ProtectedAttachments = "%protectedattachments%";
        public const string AllAttachments = "%allattachments%";
    }
}
