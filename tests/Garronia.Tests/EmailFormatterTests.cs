using Garronia.Shared.EmailComposing;
using Garronia.Shared.Models.Enums;
using Xunit;

namespace Garronia.Tests
{
    public class EmailFormatterTests
    {
        [Fact]
        public void FillsEveryPlaceholderOfTheTemplate()
        {
            var body = EmailFormatter.Format(
                "From %sender% at %senttime%: %password% for %protectedattachments% of %allattachments%, not %notprotectedattachments%",
                new PasswordEmailBodyPlaceholders("a@x.org", "pw1", "10:00", "b.txt", "a.zip", "a.zip, b.txt"));

            Assert.Equal("From a@x.org at 10:00: pw1 for a.zip of a.zip, b.txt, not b.txt", body);
        }

        [Fact]
        public void BlankTemplateTakesTheDefaultOfItsPlaceholders()
        {
            Assert.Equal("pw1", EmailFormatter.Format(" ", new PasswordEmailBodyPlaceholders("s", "pw1", "t", "", "", "")));
            Assert.Equal("[Report] password", EmailFormatter.Format(null, new PasswordEmailSubjectPlaceholders("Report", "s", "t")));
            Assert.Equal("[Report] SFTP link", EmailFormatter.Format("", new SftpLinkEmailSubjectPlaceholders("Report", "s", "t")));
        }

        [Fact]
        public void SftpLinkDefaultFollowsTheTemplateFormat()
        {
            var html = EmailFormatter.Format(null, new SftpLinkEmailBodyPlaceholders("s", "pw", "sftp://h/f.zip", "t", "", "", "", EmailTemplateFormat.Html));
            var text = EmailFormatter.Format(null, new SftpLinkEmailBodyPlaceholders("s", "pw", "sftp://h/f.zip", "t", "", "", "", EmailTemplateFormat.Text));

            Assert.Equal("<b>Link:</b> <a href=\"sftp://h/f.zip\">sftp://h/f.zip</a><br><b>Password:</b> pw", html);
            Assert.Equal($"Link: sftp://h/f.zip{System.Environment.NewLine}Password: pw", text);
        }
    }
}
