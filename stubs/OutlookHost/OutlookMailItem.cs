// Stands in for Outlook's MailItem: a mail in memory with its recipients, attachments (kept as
// files), user properties and the item events; Send raises Application.ItemSend and, unless a
// handler cancels, moves the mail to Sent Items.

namespace OutlookHost
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookMailItem : Outlook.MailItem
    {
        private readonly OutlookApplication app;
        private readonly OutlookRecipients recipients;
        private readonly OutlookAttachments attachments;
        private readonly OutlookUserProperties userProperties;
        private string subject = string.Empty;
        private string body = string.Empty;
        private string htmlBody = string.Empty;
        private Outlook.OlBodyFormat bodyFormat = Outlook.OlBodyFormat.olFormatHTML;
        private Outlook.ItemEvents_10_CloseEventHandler close;
        private bool sent;

        internal OutlookMailItem(OutlookApplication app)
        {
            this.app = app;
            recipients = new OutlookRecipients(this);
            attachments = new OutlookAttachments(app, this);
            userProperties = new OutlookUserProperties(this);
            SendUsingAccount = app.MailSession.DefaultAccount;
        }

        public event Outlook.ItemEvents_10_AfterWriteEventHandler AfterWrite;

        public event Outlook.ItemEvents_10_BeforeAttachmentSaveEventHandler BeforeAttachmentSave;

        public event Outlook.ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        event Outlook.ItemEvents_10_CloseEventHandler Outlook.ItemEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        /// <summary>
        /// The folder that holds the item; null until it is saved.
        /// </summary>
        public OutlookFolder Folder { get; internal set; }

        /// <summary>
        /// Where a first Save puts the item: Drafts, or the folder whose Items.Add made it.
        /// </summary>
        internal OutlookFolder SaveFolder { get; set; }

        public bool Deleted { get; private set; }

        public Outlook.Attachments Attachments => attachments;

        public string Body
        {
            get { return bodyFormat == Outlook.OlBodyFormat.olFormatHTML ? HtmlToText(htmlBody) : body; }
            set
            {
                body = value ?? string.Empty;
                htmlBody = "<html><body><p>" + WebUtility.HtmlEncode(body).Replace("\n", "<br>") + "</p></body></html>";
                Changed("Body");
            }
        }

        public Outlook.OlBodyFormat BodyFormat
        {
            get { return bodyFormat; }
            set
            {
                if (value == Outlook.OlBodyFormat.olFormatPlain && bodyFormat == Outlook.OlBodyFormat.olFormatHTML)
                {
                    body = HtmlToText(htmlBody);
                }
                bodyFormat = value == Outlook.OlBodyFormat.olFormatUnspecified ? Outlook.OlBodyFormat.olFormatHTML : value;
                Changed("BodyFormat");
            }
        }

        public string ConversationID { get; private set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public string EntryID { get; internal set; } = string.Empty;

        public Outlook.Inspector GetInspector => (Outlook.Inspector)app.Inspectors.Cast<OutlookInspector>().FirstOrDefault(i => i.Item == this) ?? new OutlookInspector(app, this);

        public string HTMLBody
        {
            get { return bodyFormat == Outlook.OlBodyFormat.olFormatPlain ? "<html><body><pre>" + WebUtility.HtmlEncode(body) + "</pre></body></html>" : htmlBody; }
            set
            {
                htmlBody = value ?? string.Empty;
                body = HtmlToText(htmlBody);
                bodyFormat = Outlook.OlBodyFormat.olFormatHTML;
                Changed("HTMLBody");
            }
        }

        public Outlook.Recipients Recipients => recipients;

        public bool Saved { get; private set; } = true;

        public Outlook.AddressEntry Sender { get; set; }

        public Outlook.Account SendUsingAccount { get; set; }

        /// <summary>
        /// Read-only in Outlook's object model; it turns true when the mail is sent. Redemption
        /// (late-bound) may set it on a new item before its first save.
        /// </summary>
        public bool Sent
        {
            get { return sent; }
            set
            {
                if (Folder == null)
                {
                    sent = value;
                }
            }
        }

        public DateTime SentOn { get; set; }

        public DateTime ReceivedTime { get; set; }

        public string Subject
        {
            get { return subject; }
            set
            {
                subject = value ?? string.Empty;
                Changed("Subject");
                Changed("ConversationTopic");
            }
        }

        public Outlook.UserProperties UserProperties => userProperties;

        public void Close(Outlook.OlInspectorClose SaveMode)
        {
            app.OnUiThread(() =>
            {
                OutlookInspector inspector = app.Inspectors.Cast<OutlookInspector>().FirstOrDefault(i => i.Item == this);
                if (inspector != null)
                {
                    inspector.CloseWindow(SaveMode, true);
                }
                else if (SaveMode == Outlook.OlInspectorClose.olSave)
                {
                    Save();
                }
            });
        }

        /// <summary>
        /// A saved copy in the same folder (Drafts when this one is not saved).
        /// </summary>
        public dynamic Copy()
        {
            return app.OnUiThread(() =>
            {
                var copy = new OutlookMailItem(app);
                CopyTo(copy);
                copy.sent = sent;
                copy.SentOn = SentOn;
                copy.ReceivedTime = ReceivedTime;
                copy.Sender = Sender;
                foreach (OutlookRecipient recipient in recipients)
                {
                    copy.recipients.Add(recipient.Address, (Outlook.OlMailRecipientType)recipient.Type).Resolve();
                }
                copy.Saved = true;
                (Folder ?? app.MailSession.Drafts).AddItem(copy);
                return copy;
            });
        }

        /// <summary>
        /// Closes the item's window and moves it to Deleted Items (from there, deletes it for good).
        /// </summary>
        public void Delete()
        {
            app.OnUiThread(() =>
            {
                app.Inspectors.Cast<OutlookInspector>().FirstOrDefault(i => i.Item == this)?.CloseWindow(Outlook.OlInspectorClose.olDiscard, false);
                if (app.MainExplorer.IsInlineResponse(this))
                {
                    app.MainExplorer.CloseInline();
                }
                if (Folder == null || Folder == app.MailSession.DeletedItems)
                {
                    Folder?.RemoveItem(this);
                    Deleted = true;
                }
                else
                {
                    app.MailSession.DeletedItems.AddItem(this);
                }
            });
        }

        /// <summary>
        /// The Modal argument is ignored in this stub, so the compose window never opens modally,
        /// whereas in Outlook, Display(true) shows the window as a modal one.
        /// </summary>
        public void Display([Optional] object Modal)
        {
            app.OpenInspector(this);
        }

        public dynamic Move(Outlook.MAPIFolder DestFldr)
        {
            app.OnUiThread(() => ((OutlookFolder)DestFldr).AddItem(this));
            return this;
        }

        /// <summary>
        /// Saves the item (into Drafts the first time): BeforeAttachmentSave for each attachment not
        /// saved yet (a cancelled one is left out), then AfterWrite.
        /// </summary>
        public void Save()
        {
            app.OnUiThread(() =>
            {
                foreach (OutlookAttachment attachment in attachments.Cast<OutlookAttachment>().Where(a => !a.Saved).ToList())
                {
                    bool cancel = false;
                    app.Raise(BeforeAttachmentSave, "BeforeAttachmentSave", h => h(attachment, ref cancel));
                    if (cancel)
                    {
                        attachment.Delete();
                    }
                    else
                    {
                        attachment.Saved = true;
                    }
                }
                if (Folder == null)
                {
                    (SaveFolder ?? app.MailSession.Drafts).AddItem(this);
                }
                Deleted = false;
                Saved = true;
                app.Raise(AfterWrite, "AfterWrite", h => h());
            });
        }

        /// <summary>
        /// Writes the item to a file: its headers and HTML body as text, whatever the type asked.
        /// </summary>
        public void SaveAs(string Path, [Optional] object Type)
        {
            var text = new StringBuilder();
            text.Append("Subject: ").Append(subject).Append("\r\n");
            foreach (OutlookRecipient recipient in recipients)
            {
                text.Append(recipient.TypeName).Append(": ").Append(recipient.Address).Append("\r\n");
            }
            text.Append("\r\n").Append(HTMLBody);
            try
            {
                File.WriteAllText(Path, text.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new COMException("Cannot save the file. " + e.Message, OutlookApplication.E_FAIL);
            }
        }

        /// <summary>
        /// Sends the mail: all recipients must resolve; ItemSend may cancel. A sent mail closes its
        /// window (or the reading pane's reply) and moves to Sent Items.
        /// </summary>
        public void Send()
        {
            app.OnUiThread(() =>
            {
                if (Sent)
                {
                    throw new COMException("This message has already been sent.", OutlookApplication.E_FAIL);
                }
                if (recipients.Count == 0)
                {
                    throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", OutlookApplication.E_FAIL);
                }
                if (!recipients.ResolveAll())
                {
                    throw new COMException("Outlook does not recognize one or more names. ", OutlookApplication.E_FAIL);
                }
                if (app.RaiseItemSend(this))
                {
                    return;
                }
                MarkSent();
                Sender = new OutlookAddressEntry(app.MailSession.UserName, app.MailSession.UserAddress);
                Saved = true;
                OutlookInspector inspector = app.Inspectors.Cast<OutlookInspector>().FirstOrDefault(i => i.Item == this);
                if (inspector != null && !inspector.CloseWindow(Outlook.OlInspectorClose.olDiscard, true))
                {
                    inspector.CloseWindow(Outlook.OlInspectorClose.olDiscard, false);
                }
                if (app.MainExplorer.IsInlineResponse(this))
                {
                    app.MainExplorer.CloseInline();
                }
                app.MailSession.SentItems.AddItem(this);
            });
        }

        /// <summary>
        /// A reply to this mail, addressed to its sender, quoting it.
        /// </summary>
        public OutlookMailItem Reply()
        {
            var reply = new OutlookMailItem(app);
            string quoted = Regex.Match(HTMLBody, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase) is Match m && m.Success ? m.Groups[1].Value : HTMLBody;
            reply.ConversationID = ConversationID;
            reply.subject = "RE: " + subject;
            reply.htmlBody = "<html><body><p></p><hr><p><b>From:</b> " + WebUtility.HtmlEncode(Sender?.Address ?? string.Empty)
                + "<br><b>Subject:</b> " + WebUtility.HtmlEncode(subject) + "</p>" + quoted + "</body></html>";
            reply.body = HtmlToText(reply.htmlBody);
            if (Sender != null)
            {
                reply.recipients.Add(Sender.Address, Outlook.OlMailRecipientType.olTo).Resolve();
            }
            return reply;
        }

        internal void MarkSent()
        {
            sent = true;
            SentOn = DateTime.Now;
            ReceivedTime = SentOn;
        }

        internal void Touch()
        {
            Saved = false;
        }

        internal void Changed(string propertyName)
        {
            Saved = false;
            app.Raise(PropertyChange, "PropertyChange", h => h(propertyName));
        }

        /// <summary>
        /// Raises Close; returns whether a handler cancelled it.
        /// </summary>
        internal bool RaiseClose()
        {
            bool cancel = false;
            app.Raise(close, "Close", h => h(ref cancel));
            return cancel;
        }

        private void CopyTo(OutlookMailItem copy)
        {
            copy.ConversationID = ConversationID;
            copy.subject = subject;
            copy.body = body;
            copy.htmlBody = htmlBody;
            copy.bodyFormat = bodyFormat;
            attachments.CopyTo(copy.attachments);
            userProperties.CopyTo(copy.userProperties);
        }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, "<(br|/p|/div|/tr|hr)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<(head|style|script)[^>]*>.*?</\\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }
    }
}
