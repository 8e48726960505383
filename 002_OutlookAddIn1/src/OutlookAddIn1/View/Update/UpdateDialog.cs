using OutlookAddIn1.Utilities;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.View.Update
{
    /// <summary>
    /// Offers a newer add-in version: it shows the installed and the latest version and the
    /// download link (Constants.LINK). "Skip this version" remembers the latest version, so it is
    /// not offered again; when the server requires the update that button is left out.
    /// </summary>
    public class UpdateDialog : Form
    {
        private const int ContentWidth = 420;

        private readonly string latestVersion;

        public UpdateDialog(string currentVersion, string latestVersion)
        {
            this.latestVersion = latestVersion;
            bool updateRequired = PluginSettings.Instance.ServerCompatibilityState == CompatibilityState.UPDATE_REQUIRED;

            SuspendLayout();
            Text = Properties.Text.updateDialogTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(16);

            var titleLabel = new Label
            {
                Text = Properties.Text.updateDialogMessage,
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                Font = new Font(Font, FontStyle.Bold),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            var adviceLabel = new Label
            {
                Text = updateRequired ? Properties.Text.updateRequired : Properties.Text.updateRecommended,
                AutoSize = true,
                MinimumSize = new Size(ContentWidth, 0),
                MaximumSize = new Size(ContentWidth, 0),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            var versionLabel = new Label
            {
                Text = Properties.Text.versionInformationPlugin + ": " + currentVersion + " \u2192 " + latestVersion,
                AutoSize = true,
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 10)
            };
            var downloadLink = new LinkLabel
            {
                Text = Constants.LINK,
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                UseMnemonic = false,
                Margin = new Padding(0, 0, 0, 16)
            };
            downloadLink.LinkClicked += DownloadLink_LinkClicked;

            var buttonPanel = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Anchor = AnchorStyles.Right,
                Margin = new Padding(0)
            };
            if (!updateRequired)
            {
                var skipButton = NewButton(Properties.Text.updateSkipThisVersion);
                skipButton.Click += SkipButton_Click;
                buttonPanel.Controls.Add(skipButton);
            }
            var okButton = NewButton(Properties.Text.ok);
            okButton.DialogResult = DialogResult.OK;
            buttonPanel.Controls.Add(okButton);

            var layout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                Location = new Point(Padding.Left, Padding.Top),
                Margin = new Padding(0)
            };
            layout.Controls.Add(titleLabel, 0, 0);
            layout.Controls.Add(adviceLabel, 0, 1);
            layout.Controls.Add(versionLabel, 0, 2);
            layout.Controls.Add(downloadLink, 0, 3);
            layout.Controls.Add(buttonPanel, 0, 4);
            Controls.Add(layout);
            AcceptButton = okButton;
            CancelButton = okButton;
            ResumeLayout();
        }

        private static Button NewButton(string text)
        {
            return new Button
            {
                Text = text,
                AutoSize = true,
                MinimumSize = new Size(100, 30),
                UseMnemonic = false,
                Margin = new Padding(8, 0, 0, 0)
            };
        }

        /// <summary>
        /// Opens the download in the default browser; a failure is only logged.
        /// </summary>
        private void DownloadLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(Constants.LINK);
            }
            catch (Exception exception)
            {
                EventLogger.LogError("Could not open the download link: " + exception.Message);
            }
        }

        private void SkipButton_Click(object sender, EventArgs e)
        {
            try
            {
                new VersionNumberProvider().SetIgnoreVersion(latestVersion);
            }
            catch (Exception exception)
            {
                EventLogger.LogError("Could not store the version to skip: " + exception.Message);
            }
            DialogResult = DialogResult.Ignore;
        }
    }
}
