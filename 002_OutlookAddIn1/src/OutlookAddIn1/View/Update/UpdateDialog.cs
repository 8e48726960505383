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
            TableLayoutPanel layout = ChoiceDialog.MakeDialog(this);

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

            var buttonPanel = ChoiceDialog.NewButtonRow();
            if (!updateRequired)
            {
                var skipButton = ChoiceDialog.NewButton(Properties.Text.updateSkipThisVersion);
                skipButton.Click += SkipButton_Click;
                buttonPanel.Controls.Add(skipButton);
            }
            var okButton = ChoiceDialog.NewButton(Properties.Text.ok);
            okButton.DialogResult = DialogResult.OK;
            buttonPanel.Controls.Add(okButton);

            layout.Controls.Add(titleLabel, 0, 0);
            layout.Controls.Add(adviceLabel, 0, 1);
            layout.Controls.Add(versionLabel, 0, 2);
            layout.Controls.Add(downloadLink, 0, 3);
            layout.Controls.Add(buttonPanel, 0, 4);
            AcceptButton = okButton;
            CancelButton = okButton;
            ResumeLayout();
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
