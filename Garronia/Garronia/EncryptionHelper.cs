using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garronia.Shared.Models.Api;
using Microsoft.Office.Interop.Outlook;

namespace Garronia
{
    public enum EncryptEmailMode
    {
        Encrypt,
        Skip,
        Cancel
    }

    /// <summary>Written into settings.pvs beside the encrypted body.</summary>
    public class PveSettings
    {
        public PveSettings(Guid lookupId)
        {
            LookupId = lookupId;
        }

        public Guid LookupId { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
    }

    /// <summary>Read back from settings.pvs.</summary>
    public class PveContainer
    {
        public Guid LookupId { get; set; }

        [Newtonsoft.Json.JsonProperty(nameof(PveSettings.BodyFormat))]
        public OlBodyFormat Format { get; set; }
    }

    public class DecryptionData
    {
        public byte[] MailBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public Guid LookupId { get; set; }
        public string RecipientEmail { get; set; }
    }

    public static class EncryptionHelper
    {
        public class EncryptedData
        {
            public string Key { get; set; }
            public byte[] EncryptedMessage { get; set; }
        }

        public class LookupResult
        {
            public Guid LookupId { get; set; }
            public EncryptEmailMode Mode { get; set; }
        }

        /// <summary>Encrypts the body with a fresh AES key; the IV leads the encrypted bytes.</summary>
        public static IOperationResult<EncryptedData> Encrypt(string body)
            => OperationResult.Try(() =>
            {
                using (var aes = Aes.Create())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var plain = Encoding.UTF8.GetBytes(body ?? string.Empty);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return new EncryptedData { Key = Convert.ToBase64String(aes.Key), EncryptedMessage = output.ToArray() };
                }
            });

        public static IOperationResult<string> Decrypt(byte[] encryptedMessage, byte[] key)
            => OperationResult.Try(() =>
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = encryptedMessage.Take(aes.BlockSize / 8).ToArray();
                    using (var input = new MemoryStream(encryptedMessage, aes.IV.Length, encryptedMessage.Length - aes.IV.Length))
                    using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var reader = new StreamReader(crypto, Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            });

        /// <summary>Stores the key for the recipients on the server; when it cannot, the user chooses to retry, skip or cancel.</summary>
        public static async Task<IOperationResult<LookupResult>> GetLookupId(string key, string[] recipients)
        {
            var info = new EmailEncryptionInfoApi
            {
                EncryptionKey = key,
                RecipientsAddresses = recipients.Select(x => x.Trim()).Where(x => x.Length > 0).ToArray()
            };
            while (true)
            {
                var posted = await ServerHelper.PostEmailEncryptionAsync(info);
                var lookupId = posted.Match(id => Guid.TryParse(id, out var guid) ? guid : (Guid?)null, _ => null, _ => null);
                if (lookupId.HasValue)
                    return OperationResult.Success(new LookupResult { LookupId = lookupId.Value, Mode = EncryptEmailMode.Encrypt });

                var answer = MessageBox.Show(
                    "The mail body could not be encrypted: its key was not stored on the server. (Please contact your administrator for support)"
                    + Environment.NewLine + "Press \"Yes\" to send the mail without encrypting its body, \"No\" to try again, \"Cancel\" to cancel the email sending.",
                    @"Encryption error", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Yes)
                    return OperationResult.Success(new LookupResult { Mode = EncryptEmailMode.Skip });
                if (answer == DialogResult.Cancel)
                    return OperationResult.Success(new LookupResult { Mode = EncryptEmailMode.Cancel });
            }
        }

        public static Task<IOperationResult<string>> GetKey(Guid lookupId, string recipientEmail)
            => ServerHelper.GetEmailEncryptionAsync(lookupId.ToString(), recipientEmail);
    }
}
