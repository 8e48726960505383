using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookAddIn1.Mail;
using OutlookAddIn1.View.Error;
using OutlookHost;
using Xunit;

namespace OutlookAddIn1.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    /// <summary>
    /// One Outlook stand-in with the add-in loaded, against one server stand-in, for the whole test run:
    /// the add-in's singletons live once a process, as they do in Outlook. Outlook's UI thread runs a
    /// message loop; tests act on it through Ui.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public const string ApiKey = "test-api-key";
        public const string RegistryPath = @"Software\CaldeDor";
        public static readonly ResourceManager Text = new ResourceManager("OutlookAddIn1.Properties.Text", typeof(OutlookAddIn1.Ribbon).Assembly);

        private readonly Process server;
        private readonly Thread uiThread;
        private Control marshal;
        private readonly List<Func<Form, Action>> answers = new List<Func<Form, Action>>();
        private readonly string defaultSettings;
        private readonly List<string> serverLog = new List<string>();

        public OutlookApplication App { get; private set; }
        /// <summary>What Outlook reports, such as a callback that threw; written and read on the UI thread.</summary>
        public StringWriter OutlookLog { get; } = new StringWriter();
        public AddInHost Host { get; private set; }
        public string Root { get; }
        public string ServerData { get; }
        public string SettingsFile { get; }
        public int ServerPort { get; }
        public int HttpPort { get; }
        public string WorkFolder { get; }

        public AddInFixture()
        {
            Root = FindRoot();
            WorkFolder = Path.Combine(Path.GetTempPath(), "caldedor-tests-" + Guid.NewGuid().ToString("N"));
            ServerData = Path.Combine(WorkFolder, "server");
            Directory.CreateDirectory(ServerData);
            ServerPort = FreePort();
            HttpPort = FreePort();

            defaultSettings = File.ReadAllText(Path.Combine(Root, "stubs", "CaldeDorServer", "settings.json"))
                .Replace("localhost:8443", "localhost:" + ServerPort);
            SettingsFile = Path.Combine(WorkFolder, "settings.json");
            File.WriteAllText(SettingsFile, defaultSettings);

            server = StartServer();
            Run("cert-sync", "--user \"" + Path.Combine(ServerData, "ca.crt") + "\"");

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                foreach (string name in key.GetValueNames())
                {
                    key.DeleteValue(name);
                }
                key.SetValue("Server", "localhost:" + ServerPort);
                key.SetValue("APIKey", ApiKey);
                key.SetValue("Language", "en");
                key.SetValue("CheckForNewVersion", "false");
            }
            OutlookAddIn1.Constants.UPDATE_URL = "http://localhost:" + HttpPort + "/downloads/plugin/latest";

            var started = new ManualResetEventSlim();
            Exception uiFailure = null;
            uiThread = new Thread(() =>
            {
                try
                {
                    marshal = new Control();
                    marshal.CreateControl();
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    WindowsFormsSynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    App = new OutlookApplication("user@example.com", "Outlook User");
                    App.Log = OutlookLog;
                    Host = new AddInHost(App, typeof(OutlookAddIn1.Ribbon).Assembly.Location);
                    started.Set();
                    Application.Run();
                }
                catch (Exception e)
                {
                    // Without a display Windows Forms cannot start; the tests fail instead of waiting.
                    uiFailure = e;
                    started.Set();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            started.Wait();
            if (uiFailure != null)
            {
                server.Kill();
            }
            Assert.True(uiFailure == null, "Outlook's UI thread did not start: " + uiFailure);
            if (!WaitFor(() => OutlookAddIn1.ApplicationManagement.ApplicationManager.Instance.CaldeDorLoaded, 60000))
            {
                server.Kill();
            }
            Assert.True(OutlookAddIn1.ApplicationManagement.ApplicationManager.Instance.CaldeDorLoaded,
                "the add-in did not load: " + Ui(() => string.Join(" | ", Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Cast<Control>().Select(c => c.Text).Prepend(f.Text)))));
        }

        /// <summary>
        /// Runs <paramref name="action"/> on Outlook's UI thread and waits for it.
        /// </summary>
        public T Ui<T>(Func<T> action)
        {
            return (T)marshal.Invoke(action);
        }

        public void Ui(Action action)
        {
            marshal.Invoke(action);
        }

        /// <summary>
        /// Waits, letting the UI thread run, until <paramref name="condition"/> holds on it.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int milliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (marshal != null && Ui(condition))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// The next time a window of type <typeparamref name="TForm"/> shows, <paramref name="answer"/> is
        /// called on it on the UI thread, as a user would act on it.
        /// </summary>
        public void Answer<TForm>(Action<TForm> answer) where TForm : Form
        {
            lock (answers)
            {
                answers.Add(form => form is TForm typed && form.Visible ? () => answer(typed) : (Action)null);
            }
        }

        // One answer a tick, run from the message loop after the tick: an answer may open another
        // dialog, and the timer ticks in that dialog's modal loop only once this tick has ended.
        private void AnswerDialogs()
        {
            Action act = null;
            lock (answers)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    foreach (Func<Form, Action> answer in answers)
                    {
                        act = answer(form);
                        if (act != null)
                        {
                            answers.Remove(answer);
                            break;
                        }
                    }
                    if (act != null)
                    {
                        break;
                    }
                }
            }
            if (act != null)
            {
                marshal.BeginInvoke(act);
            }
        }

        /// <summary>
        /// Answers the next ErrorDialog with OK; the returned function gives its texts, null until then.
        /// </summary>
        public Func<string> AnswerError()
        {
            string error = null;
            Answer<ErrorDialog>(dialog =>
            {
                error = Texts(dialog);
                dialog.DialogResult = DialogResult.OK;
            });
            return () => error;
        }

        /// <summary>
        /// A control and all controls inside it.
        /// </summary>
        public static IEnumerable<Control> AllControls(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(AllControls));
        }

        /// <summary>
        /// A dialog's texts and listed words, in order.
        /// </summary>
        public static string Texts(Control dialog)
        {
            return string.Join(" ", AllControls(dialog).Where(c => !(c is Form) && !(c is ButtonBase) && !(c is ListBox) && c.Text.Length > 0).Select(c => c.Text)
                .Concat(AllControls(dialog).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>().Select(i => i.ToString()))));
        }

        /// <summary>
        /// Fills the password fields of a SettingsView.
        /// </summary>
        public static void SetPassword(SettingsView view, string password)
        {
            foreach (TextBox box in AllControls(view).OfType<TextBox>().Where(b => b.UseSystemPasswordChar))
            {
                box.Text = password;
            }
        }

        /// <summary>
        /// The add-in's wrapper of <paramref name="mail"/>.
        /// </summary>
        public CaldeDorMailItem CaldeDorMailItemOf(OutlookMailItem mail)
        {
            return Ui(() => OutlookAddIn1.ApplicationManagement.ApplicationManager.Instance.GetCorrespondingCaldeDorMailItemForMailItem(mail));
        }

        /// <summary>
        /// Opens a compose window on a new mail to <paramref name="to"/>.
        /// </summary>
        public OutlookInspector NewMail(string to, string subject, string body = "<html><body><p>Hello</p></body></html>")
        {
            return Ui(() =>
            {
                OutlookInspector inspector = App.NewMail();
                OutlookMailItem mail = inspector.Item;
                mail.Recipients.Add(to);
                mail.Subject = subject;
                mail.HTMLBody = body;
                return inspector;
            });
        }

        /// <summary>
        /// A file of <paramref name="size"/> bytes in the work folder.
        /// </summary>
        public string MakeFile(string name, int size, byte fill = (byte)'a')
        {
            string path = Path.Combine(WorkFolder, "files", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Enumerable.Repeat(fill, size).ToArray());
            return path;
        }

        /// <summary>
        /// Changes the server stand-in's settings; it reads them at every request.
        /// </summary>
        public void EditServerSettings(Action<JObject> edit)
        {
            JObject settings = JObject.Parse(File.ReadAllText(SettingsFile));
            edit(settings);
            File.WriteAllText(SettingsFile, settings.ToString());
        }

        /// <summary>
        /// Puts back the server's default settings and the add-in's copy of them.
        /// </summary>
        public void ResetServerSettings()
        {
            File.WriteAllText(SettingsFile, defaultSettings);
            ReloadPluginSettings();
        }

        /// <summary>
        /// Has the add-in load the server's settings again, as its startup does.
        /// </summary>
        public void ReloadPluginSettings()
        {
            var result = OutlookAddIn1.APIManager.RetrieveInitialSettings("en").GetAwaiter().GetResult();
            Assert.True(result.IsSuccess(), result.IsSuccess() ? "" : result.GetErrorMessage());
        }

        public void SetRegistry(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key.SetValue(name, value);
            }
        }

        public void DeleteRegistry(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// Has the add-in read its registry configuration again, as at Outlook's start (Config
        /// reads it once), after SetRegistry or DeleteRegistry.
        /// </summary>
        public void ReloadConfig()
        {
            object config = Activator.CreateInstance(typeof(OutlookAddIn1.Config), true);
            typeof(OutlookAddIn1.Config).GetField("<Instance>k__BackingField", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, config);
        }

        /// <summary>
        /// The metadata the server stand-in stored for each transfer, newest last.
        /// </summary>
        public List<JObject> Transfers()
        {
            string folder = Path.Combine(ServerData, "transfers");
            if (!Directory.Exists(folder))
            {
                return new List<JObject>();
            }
            return new DirectoryInfo(folder).GetDirectories()
                .Where(d => File.Exists(Path.Combine(d.FullName, "metadata.json")))
                .OrderBy(d => d.CreationTimeUtc)
                .Select(d => JObject.Parse(File.ReadAllText(Path.Combine(d.FullName, "metadata.json"))))
                .ToList();
        }

        /// <summary>
        /// The lines the server stand-in has written to its log so far.
        /// </summary>
        public List<string> ServerLog()
        {
            lock (serverLog)
            {
                return new List<string>(serverLog);
            }
        }

        public string[] TransferFiles(string transferId)
        {
            string folder = Path.Combine(ServerData, "transfers", transferId, "files");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        public void Dispose()
        {
            try
            {
                Ui(() => Host.Unload());
            }
            catch (Exception)
            {
                // The add-in's shutdown is not what the tests check.
            }
            try
            {
                server.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private Process StartServer()
        {
            string dll = Path.Combine(Root, "stubs", "CaldeDorServer", "bin", "Debug", "net10.0", "CaldeDorServer.dll");
            var info = new ProcessStartInfo("dotnet",
                $"\"{dll}\" --port {ServerPort} --http-port {HttpPort} --settings \"{SettingsFile}\" --data \"{ServerData}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    lock (serverLog)
                    {
                        serverLog.Add(e.Data);
                    }
                }
                if (e.Data != null && e.Data.Contains("CaldeDorServer ready"))
                {
                    ready.Set();
                }
            };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(ready.Wait(60000), "the server stand-in did not start");
            return process;
        }

        private static void Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// A port of localhost that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "CaldeDor.slnx")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
