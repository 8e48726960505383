/*
 * Picks the in-progress and finished progress texts once, in the constructor, from the mail
 * actions being performed.
 */
using System.Collections.Generic;
using OutlookAddIn1.MailActions;

namespace OutlookAddIn1.Progress {
    public class CircularProgressBarText {

        public CircularProgressBarText(List<MailAction> mailActions) {
            // The combined case must be tested first, because a list holding both actions would
            // also satisfy the encrypt-only test below.
            if (mailActions.Contains(MailAction.ENCRYPT) && mailActions.Contains(MailAction.SEND_ATTACHMENTS)) {
                this.SendingInProgressText = Properties.Text.sendingFilesAndMessage;
                this.SendingFinishedText = Properties.Text.sendingFilesAndMessageFinished;

            } else if (mailActions.Contains(MailAction.ENCRYPT)) {
                this.SendingInProgressText = Properties.Text.sendingMessage;
                this.SendingFinishedText = Properties.Text.sendingMessageFinished;
            } else {
                this.SendingInProgressText = Properties.Text.sendingFiles;
                this.SendingFinishedText = Properties.Text.filesSend;
            }
        }

        public string SendingInProgressText { get; private set; }

        public string SendingFinishedText { get; private set; }
    }
}
