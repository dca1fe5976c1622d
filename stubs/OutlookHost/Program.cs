// Stand-in for Outlook: loads the add-in as VSTO would and does what the command line asks.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Garronia;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace OutlookHost
{
    public static class Program
    {
        /// <summary>
        /// OutlookHost.exe send MAILFILE OUTBOX   - compose the mail as its Account, load the ribbon, click, send.
        /// OutlookHost.exe read MAILFILE USER     - open an explorer as USER on a delivered mail and print what the user sees.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3 || (args[0] != "send" && args[0] != "read"))
            {
                Console.Error.WriteLine("usage: OutlookHost.exe send MAILFILE OUTBOX | read MAILFILE USER");
                return 2;
            }
            var mail = MailFile.Read(args[1]);
            var baseFolder = Path.GetDirectoryName(Path.GetFullPath(args[1]));
            if (args[0] == "send")
            {
                var application = Start(mail.Account, args[2]);
                var item = mail.ToItem(application, baseFolder);
                var ribbon = LoadComposeRibbon();
                foreach (var label in mail.Click)
                    Checkbox(ribbon, label).PerformClick();
                var sent = application.Send(item);
                Console.WriteLine(sent ? "Sent." : "Sending was cancelled.");
                return sent ? 0 : 1;
            }
            else
            {
                var application = Start(args[2], null);
                var item = mail.ToItem(application, baseFolder);
                item.EntryID = Guid.NewGuid().ToString("N");
                var explorer = new HostExplorer(application);
                application.HostExplorers.Open(explorer);
                explorer.Select(item);
                Console.WriteLine(MailFile.VisibleBody(item));
                item.Save();
                Console.WriteLine(item.Saved ? "Saved." : "Saving was cancelled.");
                return 0;
            }
        }

        public static Microsoft.Office.Tools.Outlook.OutlookFactory Factory { get; } = new Microsoft.Office.Tools.Outlook.OutlookFactory();

        /// <summary>Creates Outlook for the user and starts the add-in as VSTO does (once a process).</summary>
        public static HostApplication Start(string user, string outbox)
        {
            var application = new HostApplication(user, outbox);
            var addIn = new ThisAddIn();
            addIn.Initialize(application, Factory);
            addIn.OnStartup();
            return application;
        }

        /// <summary>Shows the compose ribbon: raises its Load and waits for the add-in to set the checkboxes.</summary>
        public static RibbonBase LoadComposeRibbon()
        {
            var ribbon = Factory.GetRibbonFactory().Ribbons.FirstOrDefault(r => r.RibbonType == "Microsoft.Outlook.Mail.Compose")
                ?? throw new InvalidOperationException("The add-in created no compose ribbon.");
            var before = State(ribbon);
            ribbon.PerformLoad();
            for (var waited = 0; waited < 5000 && State(ribbon) == before; waited += 50)
                Thread.Sleep(50);
            return ribbon;
        }

        private static string State(RibbonBase ribbon)
            => string.Join(",", ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonCheckBox>().Select(c => $"{c.Checked}{c.Enabled}"));

        public static RibbonCheckBox Checkbox(RibbonBase ribbon, string label)
            => ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonCheckBox>().First(c => c.Label == label);
    }
}
