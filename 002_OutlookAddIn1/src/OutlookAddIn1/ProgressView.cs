/*
 * A borderless, fixed-size form that shows sending progress for a list of mail actions as a
 * circular bar with percent text, a status label and a finished image. Background work reports
 * through SetUploadPercent, which routes control updates through Invoke when called off the UI
 * thread and switches the status text once the value reaches exactly 100. The form owns a
 * CancellationTokenSource whose token is handed out by GetCancellationToken and signalled only by
 * Cancel, which then disposes the form.
 */
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Progress;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace OutlookAddIn1
{
    public class ProgressView : Form
    {
        public CircularProgressBar.CircularProgressBar circularProgressBar;
        private CircularProgressBarText progressBarText;
        private IContainer components;
        private Label versionInfo;
        private PictureBox caldeDorLogo;
        private Label progressLabel;
        private Label encryptingLabel;
        
        /// <summary>
        /// Disposed in Dispose; callers receive only its token.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        public PictureBox caldedorFinished;
        /// <summary>
        /// Copied from the bar right after InitializeComponent, so it holds whatever maximum the
        /// bar has at construction.
        /// </summary>
        public int Maximum { get; private set; }
        public string ID { get; set; }


        public ProgressView(List<MailAction> mailActions)
        {
            ID = RandomGenerator.GenerateRandomID();
            progressBarText = new CircularProgressBarText(mailActions);
            // The lines after this write to controls it creates, so it must come first;
            // progressBarText is built beforehand and supplies the in-progress and finished texts.
            InitializeComponent();
            Maximum = circularProgressBar.Maximum;
            progressLabel.Text = progressBarText.SendingInProgressText;
            encryptingLabel.Text = Properties.Text.mailNotification;
            versionInfo.Text = new VersionNumberProvider().GetVersion();
            circularProgressBar.Text = "0%";
            caldedorFinished.Visible = false;
            // The form has no border style, so these handlers draw its border and top divider.
            Paint += PaintUtilities.PaintFormBorder;
            Paint += PaintUtilities.PaintTopDivider;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                cancellationTokenSource.Dispose();
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                // Off the UI thread, base.Dispose() runs through Invoke; it calls the virtual
                // Dispose(true), so this override runs again on the UI thread and takes the else
                // branch.
                if (InvokeRequired)
                {
                    Invoke(new Action(() => {
                        base.Dispose();
                    }));
                }
                else
                {
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                // Failures during disposal are logged, not rethrown.
                EventLogger.LogError(e.Message + e.StackTrace);
            }
        }

        #region Cancel

        /// <summary>
        /// Order matters: the cancelled text is set before the token is signalled, then the calling
        /// thread blocks for five seconds before the form disposes itself.
        /// </summary>
        private void Cancel()
        {
            EventLogger.LogDebug("Progress has been cancelled");
            SetSendStatusText(Properties.Text.sendingCancelled);
            cancellationTokenSource.Cancel();
            Thread.Sleep(5000);
            base.Dispose();
        }

        #endregion

        public CancellationToken GetCancellationToken()
        {
            EventLogger.LogDebug("Retrieved CancellationToken");
            return cancellationTokenSource.Token;
        }

        public void SetErrorMessage(string text)
        {
            // Refresh draws this text at once, because Cancel replaces it with the cancelled text.
            progressLabel.Text = text;
            progressLabel.Refresh();
            Cancel();
        }

        /// <summary>
        ///     Method to set the progress of the progressbar.
        /// </summary>
        /// <param name="value"></param>
        public void SetUploadPercent(int value)
        {
            // The value goes unclamped to both calls, so 120 shows "120%" while the bar itself is
            // clamped to 100.
            if (InvokeRequired)
            {
                Invoke(new Action(() => SetProgressBarValue(value)));
                Invoke(new Action(() => SetProgressBarText(value.ToString())));
            }
            else
            {
                SetProgressBarValue(value);
                SetProgressBarText(value.ToString());
            }
           

            // Pauses the calling thread 20 ms after each update.
            Thread.Sleep(20);
            // Only exactly 100 counts as finished; 120 keeps the in-progress text and never shows
            // the finished image.
            if (value == 100)
            {
                SetCompleteLogo();
                if (InvokeRequired)
                {
                    Invoke(new Action(() => SetSendStatusText(progressBarText.SendingFinishedText)));
                }
                else
                {
                    SetSendStatusText(progressBarText.SendingFinishedText);
                }
            }
            else
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() => SetSendStatusText(progressBarText.SendingInProgressText)));
                }
                else
                {
                    SetSendStatusText(progressBarText.SendingInProgressText);
                }
            }
            
        }

        /// <summary>
        ///     Displays an image, signifying that the process is completed and that the
        ///     user may close the window.
        /// </summary>
        private void SetCompleteLogo()
        {
            EventLogger.LogDebug("Transfer completed. Setting finished logo.");
            // Empty text takes the branch that adds no percent sign, leaving the centre of the bar
            // blank.
            SetProgressBarText("");
            if (InvokeRequired)
            {
                // Each property change is a separate Invoke call onto the UI thread.
                Invoke(new Action(() => caldedorFinished.Visible = true));
                Invoke(new Action(() => caldedorFinished.Refresh()));
            }
            else
            {
                caldedorFinished.Visible = true;
                caldedorFinished.Refresh();
            }
            
        }

        private void SetProgressBarValue(int value)
        {
            // Clamps to 1..100 because the designer sets the bar's Minimum to 1: 0 becomes 1 and
            // 150 becomes 100.
            if (value <= 0)
                value = 1;

            if (value >= 100)
                value = 100;
            circularProgressBar.Value = value;
        }

        /// <summary>
        /// Null or empty text is written as it is; any other value gets "%" appended, so "42" shows
        /// "42%".
        /// </summary>
        private void SetProgressBarText(string value)
        {
            if (InvokeRequired)
            {
                if (string.IsNullOrEmpty(value))
                {
                    Invoke(new Action(() => circularProgressBar.Text = value));
                    Invoke(new Action(() => circularProgressBar.Refresh()));
                }
                else
                {
                    Invoke(new Action(() => circularProgressBar.Text = value + "%"));
                    Invoke(new Action(() => circularProgressBar.Refresh()));
                }

            }
            else
            {
                if (string.IsNullOrEmpty(value))
                {
                    circularProgressBar.Text = value;
                    circularProgressBar.Refresh();
                }
                else
                {
                    circularProgressBar.Text = value + "%";
                    circularProgressBar.Refresh();
                }
            }
            // Reads the bar's Text after the update, so the log shows what was actually set.
            EventLogger.LogDebug("ProgressBar text has been set to: " + circularProgressBar.Text);
        }

        /// <summary>
        ///     Displays/changes the status text for the currently ongoing process.
        /// </summary>
        /// <param name="txt"></param>
        public void SetSendStatusText(string txt)
        {
            // Writes the labels directly without Invoke, so callers off the UI thread wrap this
            // call themselves, as SetUploadPercent does.
            progressLabel.Text = txt;
            encryptingLabel.Text = Properties.Text.mailNotification;
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.versionInfo = new System.Windows.Forms.Label();
            this.caldeDorLogo = new System.Windows.Forms.PictureBox();
            this.progressLabel = new System.Windows.Forms.Label();
            this.encryptingLabel = new System.Windows.Forms.Label();
            this.caldedorFinished = new System.Windows.Forms.PictureBox();
            this.circularProgressBar = new CircularProgressBar.CircularProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.caldeDorLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.caldedorFinished)).BeginInit();
            this.SuspendLayout();
            // 
            // versionInfo
            // 
            this.versionInfo.AutoSize = true;
            this.versionInfo.BackColor = System.Drawing.Color.Transparent;
            this.versionInfo.ForeColor = System.Drawing.Color.Black;
            this.versionInfo.Location = new System.Drawing.Point(334, 56);
            this.versionInfo.Name = "versionInfo";
            this.versionInfo.Size = new System.Drawing.Size(46, 13);
            this.versionInfo.TabIndex = 49;
            this.versionInfo.Text = "v 5.0.30";
            this.versionInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // caldeDorLogo
            // 
            this.caldeDorLogo.Image = global::OutlookAddIn1.Properties.Resources.Logo1;
            this.caldeDorLogo.Location = new System.Drawing.Point(1, 16);
            this.caldeDorLogo.Name = "caldeDorLogo";
            this.caldeDorLogo.Size = new System.Drawing.Size(171, 53);
            this.caldeDorLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.caldeDorLogo.TabIndex = 48;
            this.caldeDorLogo.TabStop = false;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = true;
            this.progressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressLabel.Location = new System.Drawing.Point(40, 379);
            this.progressLabel.MaximumSize = new System.Drawing.Size(320, 80);
            this.progressLabel.MinimumSize = new System.Drawing.Size(320, 80);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(320, 80);
            this.progressLabel.TabIndex = 52;
            this.progressLabel.Text = "CaldeDor is processing your attachments.";
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // encryptingLabel
            // 
            this.encryptingLabel.AutoSize = true;
            this.encryptingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.encryptingLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(110)))), ((int)(((byte)(33)))), ((int)(((byte)(124)))));
            this.encryptingLabel.Location = new System.Drawing.Point(34, 457);
            this.encryptingLabel.MaximumSize = new System.Drawing.Size(333, 60);
            this.encryptingLabel.MinimumSize = new System.Drawing.Size(333, 60);
            this.encryptingLabel.Name = "encryptingLabel";
            this.encryptingLabel.Size = new System.Drawing.Size(333, 60);
            this.encryptingLabel.TabIndex = 53;
            this.encryptingLabel.Text = "You will receive an e-mail notification when the receiver has downloaded the atta" +
    "chments.";
            this.encryptingLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // caldedorFinished
            // 
            this.caldedorFinished.Image = global::OutlookAddIn1.Properties.Resources.caldedor_f1;
            this.caldedorFinished.Location = new System.Drawing.Point(169, 186);
            this.caldedorFinished.MaximumSize = new System.Drawing.Size(64, 103);
            this.caldedorFinished.MinimumSize = new System.Drawing.Size(64, 103);
            this.caldedorFinished.Name = "caldedorFinished";
            this.caldedorFinished.Size = new System.Drawing.Size(64, 103);
            this.caldedorFinished.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.caldedorFinished.TabIndex = 54;
            this.caldedorFinished.TabStop = false;
            this.caldedorFinished.Visible = false;
            // 
            // circularProgressBar
            // 
            this.circularProgressBar.AnimationFunction = WinFormAnimation.KnownAnimationFunctions.BackEaseInOut;
            this.circularProgressBar.AnimationSpeed = 0;
            this.circularProgressBar.BackColor = System.Drawing.Color.White;
            this.circularProgressBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 40F, System.Drawing.FontStyle.Bold);
            this.circularProgressBar.ForeColor = System.Drawing.Color.Black;
            this.circularProgressBar.InnerColor = System.Drawing.Color.White;
            this.circularProgressBar.InnerMargin = 2;
            this.circularProgressBar.InnerWidth = -1;
            this.circularProgressBar.Location = new System.Drawing.Point(87, 121);
            this.circularProgressBar.MarqueeAnimationSpeed = 10;
            this.circularProgressBar.Minimum = 1;
            this.circularProgressBar.Name = "circularProgressBar";
            this.circularProgressBar.OuterColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(216)))), ((int)(((byte)(216)))));
            this.circularProgressBar.OuterMargin = -25;
            this.circularProgressBar.OuterWidth = 26;
            this.circularProgressBar.ProgressColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(226)))), ((int)(((byte)(0)))));
            this.circularProgressBar.ProgressWidth = 25;
            this.circularProgressBar.SecondaryFont = new System.Drawing.Font("Microsoft Sans Serif", 36F);
            this.circularProgressBar.Size = new System.Drawing.Size(226, 226);
            this.circularProgressBar.StartAngle = 270;
            this.circularProgressBar.Step = 1;
            this.circularProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.circularProgressBar.SubscriptColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(166)))), ((int)(((byte)(166)))));
            this.circularProgressBar.SubscriptMargin = new System.Windows.Forms.Padding(10, -35, 0, 0);
            this.circularProgressBar.SubscriptText = "";
            this.circularProgressBar.SuperscriptColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(166)))), ((int)(((byte)(166)))));
            this.circularProgressBar.SuperscriptMargin = new System.Windows.Forms.Padding(10, 35, 0, 0);
            this.circularProgressBar.SuperscriptText = "";
            this.circularProgressBar.TabIndex = 51;
            this.circularProgressBar.TextMargin = new System.Windows.Forms.Padding(8, 8, 0, 0);
            this.circularProgressBar.Value = 1;
            // 
            // ProgressView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 550);
            this.Controls.Add(this.caldedorFinished);
            this.Controls.Add(this.encryptingLabel);
            this.Controls.Add(this.progressLabel);
            this.Controls.Add(this.circularProgressBar);
            this.Controls.Add(this.versionInfo);
            this.Controls.Add(this.caldeDorLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(400, 550);
            this.MinimumSize = new System.Drawing.Size(400, 550);
            this.Name = "ProgressView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ProgressForm";
            ((System.ComponentModel.ISupportInitialize)(this.caldeDorLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.caldedorFinished)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
