/*
 * Handles selection changes in an Outlook explorer window. When a newly selected mail item differs
 * from the last one, it closes the last one without saving and records the new one. If the new
 * item is decryptable, it resolves the current user's address and decrypts the mail, blocking
 * until that finishes. Failures become messages that are audited and logged. Events let listeners
 * react to closing and to control invalidation by control ID.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using OpenTracing;
using System;
using System.Collections.Generic;

namespace Garronia
{
    internal partial class OutlookExplorer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static ITracer _tracer;
        /// <summary>
        /// Static, so every explorer instance shares it and selection handling is serialized across
        /// all of them.
        /// </summary>
        private static object lockObject = new object();
        private Dictionary<MailItem, string> items;
        /// <summary>
        /// The last selected mail. Its EntryID detects a reselection, and it is closed when a
        /// different mail is selected.
        /// </summary>
        private MailItem previousItem;
        private Explorer m_Window;

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        /// <summary>
        /// Outlook collections are 1-based, so this reads the first selected item. A non-mail
        /// selection gives a success holding null.
        /// </summary>
        private IOperationResult<OutlookItem> GetSelectedMailItem() =>
            Window.Selection[1] is MailItem mailItem ? OperationResult.Success(new OutlookItem(mailItem)) : OperationResult.Success<OutlookItem>(null);

        private void m_Window_SelectionChange()
        {
            // Returns before Selection[1] is read, since an empty selection has no first item.
            if (Window.Selection.Count == 0) return;

            lock (lockObject)
            {
                OperationResult.Bind(GetSelectedMailItem(), (item) => OperationResult.Try(() =>
                {
                    if (item == null) return false;
                    // The same EntryID means the same message was selected again, so nothing is
                    // closed or decrypted.
                    if (item.EntryID == previousItem?.EntryID) return false;
                    
                    if (previousItem != null)
                    {
                        try
                        {
                            // olDiscard drops unsaved changes, and errors are ignored so the new
                            // selection is still handled.
                            previousItem.Close(OlInspectorClose.olDiscard);
                        }
                        catch
                        {
                        }
                    }

                    // Recorded before the decryptability check, so even a non-decryptable mail is
                    // closed on the next change.
                    previousItem = item.MailItem;

                    if (!MailHelper.Decryptable(item)) return false;

                    // On the thread pool: awaits on the UI thread would post back to it while it waits below.
                    var task = System.Threading.Tasks.Task.Run(() => LogHelper.WithLoggingAsync(OperationResult.UseErrorAsync(
                        OperationResult.BindAsync(
                            TraceHelper.Trace(_tracer, "Add-In::Get-Current-Address", () => GetCurrentAddress()),
                            async (currentAddress) => await TraceHelper.TraceAsync(_tracer, "Add-In::Decrypt-Email", async () => await DecryptEmail(item, currentAddress))),

                        (errorMessage) => AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(Guid.Empty, errorMessage),
                        (exception) =>
                        {
                            return "Add-In Exception while reading the selected mail: " + exception.Message;
                        }),
                    _logger));

                    // Blocks the selection handler, still inside the lock, until decryption and
                    // any error handling finish.
                    _ = task.Result;

                    // Every path returns false, so the outcome of the Bind is never used.
                    return false;
                }));
            }
        }

        private IOperationResult<string> GetCurrentAddress() => OperationResult.Try(() =>
        {
            // The null-conditional chain passes null when the window, application or session is
            // missing, and that is logged as "empty".
            var currentAddress = MailHelper.GetCurrentAddress(Window?.Application?.Session?.CurrentUser);

            _logger.Info($"current address is {(currentAddress ?? "empty")}");

            return currentAddress;
        });

        /// <summary>
        /// Setting Cancel to true stops the write of the item this handler is attached to.
        /// </summary>
        private void Mail_Write(ref bool Cancel) => Cancel = true;

        private void RaiseInvalidateControl(string controlID)
        {
            if (InvalidateControl != null)
                InvalidateControl(this, new InvalidateEventArgs(controlID));
        }

        internal Explorer Window
        {
            get
            {
                return m_Window;
            }
        }

        /// <summary>
        /// Carries the ID of the control that listeners should refresh.
        /// </summary>
        public class InvalidateEventArgs : EventArgs
        {
            private string m_ControlID;

            public InvalidateEventArgs(string controlID)
            {
                m_ControlID = controlID;
            }

            public string ControlID
            {
                get { return m_ControlID; }
            }
        }
    }
}
