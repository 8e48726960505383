using OutlookAddIn1.Utilities;
using System;
using System.Threading;

namespace OutlookAddIn1.Progress
{
    /// <summary>
    /// Drives the ProgressView of one send and owns its cancellation. It is the
    /// IProgress&lt;ProgressModel&gt; that the send reports to: a byte count sets the percentage
    /// of the files' total size, Hide closes the view and Error shows the
    /// message in it, which cancels the send. Make it on Outlook's UI thread: reports from any
    /// thread are carried out on the thread it was made on.
    /// </summary>
    public class ProgressReporter : IProgress<ProgressModel>
    {
        private readonly ProgressView progressView;
        private readonly CancellationToken cancellationToken;
        private readonly SynchronizationContext synchronizationContext;
        private long totalFileSize;

        public ProgressReporter(ProgressView progressView)
        {
            this.progressView = progressView;
            // Taken once, so the token stays readable after the view has disposed its source.
            this.cancellationToken = progressView.GetCancellationToken();
            this.synchronizationContext = SynchronizationContext.Current;
        }

        public CancellationToken GetCancellationToken()
        {
            return cancellationToken;
        }

        /// <summary>
        /// The number of bytes that counts as 100%; with no bytes any byte count shows 100%.
        /// </summary>
        public void SetTotalFileSize(long totalFileSize)
        {
            this.totalFileSize = totalFileSize;
        }

        public void Report(ProgressModel value)
        {
            if (synchronizationContext != null)
            {
                synchronizationContext.Post(state => Apply(value), null);
            }
            else
            {
                Apply(value);
            }
        }

        private void Apply(ProgressModel value)
        {
            try
            {
                if (progressView.IsDisposed)
                {
                    EventLogger.LogDebug("Progress view " + progressView.ID + " is already closed.");
                    return;
                }

                if (value.HideForm)
                {
                    progressView.Hide();
                    progressView.Dispose();
                }
                else if (value.IsError)
                {
                    progressView.SetErrorMessage(value.ErrorMessage);
                }
                else
                {
                    progressView.SetUploadPercent(totalFileSize > 0 ? (int)(value.BytesUploaded * 100 / totalFileSize) : 100);
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not update the progress view: " + e.Message + e.StackTrace);
            }
        }
    }
}
