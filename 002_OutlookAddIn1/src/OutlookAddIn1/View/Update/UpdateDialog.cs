/*
 * Builds the update prompt on top of ChoiceDialog. The constructor reads the server compatibility
 * state once and uses it to choose the required or recommended message. It then stacks a version
 * line and the download link in a top-down panel and adds the buttons. The link and skip handlers
 * run later, on user clicks. Both catch every exception and only log it, so a failed browser start
 * or settings write never reaches the caller. The skip handler needs latestVersion, so the
 * constructor keeps it in a field.
 */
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
    public class UpdateDialog : ChoiceDialog
    {
        private readonly string latestVersion;

        public UpdateDialog(string currentVersion, string latestVersion)
        {
            this.latestVersion = latestVersion;
            // Read once here, so a change of state while the dialog is open alters neither the
            // message nor whether the skip button exists.
            bool updateRequired = PluginSettings.Instance.ServerCompatibilityState == CompatibilityState.UPDATE_REQUIRED;

            SetTexts(Properties.Text.updateDialogMessage, updateRequired ? Properties.Text.updateRequired : Properties.Text.updateRecommended);
            Text = Properties.Text.updateDialogTitle;

            var versionPanel = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Margin = new Padding(0, 0, 0, 16)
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
                Margin = new Padding(0)
            };
            downloadLink.LinkClicked += DownloadLink_LinkClicked;
            versionPanel.Controls.Add(versionLabel);
            versionPanel.Controls.Add(downloadLink);
            AddContent(versionPanel);

            if (!updateRequired)
            {
                // The Click handler stores the skipped version before ShowDialog returns Ignore,
                // so the caller can rely on it being saved or logged as failed.
                AddButton(Properties.Text.updateSkipThisVersion, DialogResult.Ignore).Click += SkipButton_Click;
            }
            Button okButton = AddButton(Properties.Text.ok, DialogResult.OK);
            AcceptButton = okButton;
            // OK serves as both accept and cancel button, so Enter and Escape close the dialog the
            // same way as the OK button.
            CancelButton = okButton;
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
        }
    }
}
