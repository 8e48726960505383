// Stands in for Outlook itself: the program that starts the in-memory Outlook, loads the add-in
// and lets the user act on Outlook by typing commands, one a line (help lists them). Like
// Outlook, it runs a Windows Forms message loop on its main STA thread; each command runs there.

namespace OutlookHost
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public static class Program
    {
        private const string Usage = "Usage: OutlookHost.exe [--user ADDRESS]";

        [STAThread]
        public static int Main(string[] args)
        {
            string user = "user@example.com";
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? null : args[i])
                {
                    case "--user": user = value; break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }

            var context = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            var shell = new Shell(new OutlookApplication(user), Console.Out);
            context.Post(_ => shell.Start(), null);
            var reader = new Thread(() =>
            {
                string line;
                while (!shell.Quitting && (line = Console.ReadLine()) != null)
                {
                    context.Send(_ => shell.Execute(line), null);
                }
                if (!shell.Quitting)
                {
                    context.Post(_ => shell.Execute("quit"), null);
                }
            }) { IsBackground = true };
            reader.Start();
            System.Windows.Forms.Application.Run();
            // Outlook's process ends when Outlook closes, whatever threads an add-in left running.
            Environment.Exit(0);
            return 0;
        }
    }

    /// <summary>
    /// Carries out the typed commands on an in-memory Outlook.
    /// </summary>
    public class Shell
    {
        private const string Help =
@"new                    open a new mail in a compose window
to|cc|bcc ADDRESS      add a recipient to the current mail
subject TEXT           set its subject
body TEXT              set its body (HTML)
format html|plain|rtf  set its body format
attach PATH            attach a file with Outlook's own Attach File
ribbon                 show the compose ribbon's add-in controls and their state
click ID [true|false]  click a ribbon control (a toggle: pressed or not);
                       click AttachFile opens the add-in's file dialog
send                   send the current mail
save                   save it (a new mail goes to Drafts)
close                  close its window (saving changes) or the inline reply
open FOLDER N          open item N of a folder in a window
reply                  reply in the reading pane to the first Inbox mail
popout                 move the inline reply into its own window
folder NAME            list a folder's items
quit                   leave Outlook";

        private readonly OutlookApplication app;
        private readonly TextWriter output;
        private AddInHost host;
        private object focus;

        public Shell(OutlookApplication app, TextWriter output)
        {
            this.app = app;
            this.output = output;
            app.Log = output;
        }

        public bool Quitting { get; private set; }

        /// <summary>
        /// Puts a sample mail in the Inbox and loads the add-in; Outlook carries on without the
        /// add-in when it fails to load.
        /// </summary>
        public void Start()
        {
            app.AddReceivedMail("Ann Example", "ann@example.org", "Project files", "<html><body><p>Hello,</p><p>could you send me the project files?</p></body></html>");
            try
            {
                host = new AddInHost(app);
                output.WriteLine("add-in loaded");
            }
            catch (Exception e)
            {
                app.Report("Loading the add-in", e);
                output.WriteLine("the add-in could not be loaded; Outlook runs without it");
            }
            app.MailSession.SentItems.Items.ItemAdd += item => output.WriteLine("[Outlook] \"" + ((OutlookMailItem)item).Subject + "\" is in Sent Items");
            output.WriteLine("Outlook stand-in ready (" + app.MailSession.UserAddress + "); type help for the commands");
        }

        public void Execute(string line)
        {
            string command = line.Trim().Split(' ')[0].ToLowerInvariant();
            string argument = line.Trim().Substring(command.Length).Trim();
            try
            {
                output.WriteLine(Run(command, argument));
            }
            catch (Exception e) when (e is COMException || e is InvalidOperationException || e is IOException || e is ArgumentException)
            {
                output.WriteLine("error: " + e.Message);
            }
        }

        private string Run(string command, string argument)
        {
            switch (command)
            {
                case "":
                    return string.Empty;
                case "help":
                    return Help;
                case "new":
                    focus = app.NewMail();
                    return "new mail in a compose window";
                case "to":
                case "cc":
                case "bcc":
                    var type = command == "to" ? Outlook.OlMailRecipientType.olTo : command == "cc" ? Outlook.OlMailRecipientType.olCC : Outlook.OlMailRecipientType.olBCC;
                    OutlookRecipient recipient = ((OutlookRecipients)Current().Recipients).Add(argument, type);
                    return recipient.Resolve() ? recipient.TypeName + ": " + recipient.Address : "\"" + argument + "\" is added but not resolved";
                case "subject":
                    Current().Subject = argument;
                    return "subject set";
                case "body":
                    Current().HTMLBody = "<html><body>" + argument + "</body></html>";
                    return "body set";
                case "format":
                    Current().BodyFormat = argument == "plain" ? Outlook.OlBodyFormat.olFormatPlain : argument == "rtf" ? Outlook.OlBodyFormat.olFormatRichText : Outlook.OlBodyFormat.olFormatHTML;
                    return "format set";
                case "attach":
                    OutlookMailItem mail = Current();
                    Outlook.Attachment attachment = mail.Attachments.Add(argument, Outlook.OlAttachmentType.olByValue, mail.Attachments.Count + 1, Path.GetFileName(argument));
                    return "attached " + attachment.DisplayName + " (" + attachment.Size + " bytes)";
                case "ribbon":
                    return Ribbon();
                case "click":
                    return Click(argument);
                case "send":
                    return Send();
                case "save":
                    mail = Current();
                    mail.Save();
                    return "saved in " + mail.Folder.Name;
                case "close":
                    return Close();
                case "open":
                    return Open(argument);
                case "reply":
                    OutlookMailItem original = app.MailSession.Inbox.MailItems.FirstOrDefault() ?? throw new InvalidOperationException("the Inbox is empty");
                    focus = app.MainExplorer.ReplyInline(original);
                    return "replying inline to \"" + original.Subject + "\"";
                case "popout":
                    focus = app.MainExplorer.PopOut();
                    return "the reply is in its own window";
                case "folder":
                    return Folder(argument);
                case "quit":
                    Quit();
                    return "bye";
                default:
                    return "unknown command " + command + "; type help";
            }
        }

        /// <summary>
        /// The mail the user is working on: in the window or inline reply last used, else in the
        /// front window, else the inline reply.
        /// </summary>
        private OutlookMailItem Current()
        {
            return Current(out OutlookInspector inspector);
        }

        private OutlookMailItem Current(out OutlookInspector inspector)
        {
            inspector = null;
            var reply = (object)app.MainExplorer.ActiveInlineResponse as OutlookMailItem;
            if (focus is OutlookMailItem && focus == reply)
            {
                return reply;
            }
            inspector = focus as OutlookInspector;
            if (inspector == null || inspector.IsClosed)
            {
                inspector = app.ActiveInspector() as OutlookInspector;
            }
            return inspector?.Item ?? reply ?? throw new InvalidOperationException("no mail is open: use new, open or reply first");
        }

        private OutlookInspector ComposeWindow()
        {
            Current(out OutlookInspector inspector);
            if (inspector == null || inspector.Item.Sent)
            {
                throw new InvalidOperationException("the add-in's ribbon is in compose windows only (popout an inline reply first)");
            }
            if (host == null)
            {
                throw new InvalidOperationException("the add-in is not loaded");
            }
            return inspector;
        }

        private string Ribbon()
        {
            var lines = host == null ? null : host.GetComposeControls(ComposeWindow()).Select(s =>
                (s.Kind == "group" || s.Kind == "command" ? string.Empty : "  ") + s.Kind + " " + s.Id + " \"" + s.Label + "\""
                + (s.Kind == "command" ? string.Empty : " visible=" + s.Visible + " enabled=" + s.Enabled)
                + (s.Pressed.HasValue ? " pressed=" + s.Pressed : string.Empty)
                + (s.Image != null ? " image=" + s.Image : string.Empty));
            return lines == null ? "the add-in is not loaded" : string.Join(Environment.NewLine, lines);
        }

        private string Click(string argument)
        {
            string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "usage: click ID [true|false]";
            }
            bool? pressed = words.Length > 1 && bool.TryParse(words[1], out bool value) ? value : (bool?)null;
            return host == null ? "the add-in is not loaded" : host.Click(words[0], ComposeWindow(), pressed);
        }

        private string Send()
        {
            OutlookMailItem mail = Current();
            mail.Send();
            return mail.Sent ? "sent" : "send cancelled";
        }

        private string Close()
        {
            OutlookMailItem mail = Current(out OutlookInspector inspector);
            if (inspector == null)
            {
                app.MainExplorer.CloseInline();
                return "inline reply closed";
            }
            // In this stub, olPromptForSave asks nothing and saves any unsaved changes to an item
            // that is not deleted, as if the user answered Yes. Outlook would show the save prompt
            // to the user.
            inspector.Close(Outlook.OlInspectorClose.olPromptForSave);
            return inspector.IsClosed ? "closed \"" + mail.Subject + "\"" : "close cancelled";
        }

        private string Open(string argument)
        {
            int space = argument.LastIndexOf(' ');
            OutlookFolder folder = space > 0 ? app.MailSession.FindFolder(argument.Substring(0, space)) : null;
            if (folder == null || !int.TryParse(argument.Substring(space + 1), out int n) || n < 1 || n > folder.MailItems.Count)
            {
                return "usage: open FOLDER N (see folder)";
            }
            OutlookMailItem mail = folder.MailItems[n - 1];
            mail.Display(false);
            focus = app.ActiveInspector();
            return "opened \"" + mail.Subject + "\"";
        }

        private string Folder(string name)
        {
            OutlookFolder folder = app.MailSession.FindFolder(name) ?? throw new InvalidOperationException("no folder " + name);
            var text = new System.Text.StringBuilder(folder.FolderPath + ": " + folder.MailItems.Count + " item(s)");
            int n = 0;
            foreach (OutlookMailItem mail in folder.MailItems)
            {
                text.AppendLine().Append(Describe(mail, ++n));
            }
            return text.ToString();
        }

        /// <summary>
        /// A mail's subject, recipients, HTML body, attachments and user properties.
        /// </summary>
        private static string Describe(OutlookMailItem mail, int n)
        {
            var text = new System.Text.StringBuilder(" " + n + ". \"" + mail.Subject + "\"" + (mail.Sent ? " sent " + mail.SentOn : " draft"));
            text.AppendLine().Append("    " + string.Join("; ", mail.Recipients.Cast<OutlookRecipient>().Select(r => r.TypeName + ": " + r.Address)));
            text.AppendLine().Append("    HTML: " + mail.HTMLBody);
            foreach (OutlookAttachment attachment in mail.Attachments)
            {
                text.AppendLine().Append("    attachment " + attachment.DisplayName + " (" + attachment.Size + " bytes)");
            }
            foreach (OutlookUserProperty property in mail.UserProperties)
            {
                text.AppendLine().Append("    property " + property.Name + " = " + property.Value);
            }
            return text.ToString();
        }

        private void Quit()
        {
            if (Quitting)
            {
                return;
            }
            Quitting = true;
            host?.Unload();
            try
            {
                Directory.Delete(app.StorageFolder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            System.Windows.Forms.Application.Exit();
        }
    }
}
