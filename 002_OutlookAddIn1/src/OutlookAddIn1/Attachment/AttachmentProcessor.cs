/*
 * Sends an outgoing mail's attachments as one transfer. Process first prepares the attachment
 * model, then builds HTML when the mail's actions include ENCRYPT or SEND_NTA7516. Upload then
 * builds encrypted metadata from the mail, files, recipients and that HTML and posts everything to
 * the SEND_OUTLOOK_TRANSFER endpoint. The attachment model, HTML and metadata are kept in fields
 * between these steps, so Upload depends on Process having set them first. Each step returns a
 * Result, and the first error ends the run with that message.
 */
using OutlookAddIn1.Api;
using OutlookAddIn1.Html;
using OutlookAddIn1.Mail;
using OutlookAddIn1.MailActions;
using OutlookAddIn1.Progress;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;

namespace OutlookAddIn1.Attachment
{
    public class AttachmentProcessor
    {
        private Dictionary<string, string> metadata;
        private AttachmentModel attachmentModel;
        private string htmlContent;
        private readonly string transferId;
        private readonly string conversationId;
        private readonly CaldeDorMailItem fMailItem;
        private readonly List<MailAction> mailActions;
        private readonly List<string> fileAttachments;
        private readonly List<TransferRecipient> transferRecipients;
        private readonly ProgressReporter progressReporter;
        private readonly IProgress<ProgressModel> progress;
        private readonly Dictionary<UploadManager, EndPoint> uploadManagers = new Dictionary<UploadManager, EndPoint>();

        /// <summary>
        /// Keeps the progress reporter and its IProgress sink so the preparer and Upload can report
        /// progress, and so Upload can take the cancellation token.
        /// </summary>
        public AttachmentProcessor(string transferId, string conversationId, CaldeDorMailItem fMailItem,
          List<string> fileAttachments, List<TransferRecipient> transferRecipients, ProgressReporter progressReporter, IProgress<ProgressModel> progress)
        {
            this.transferId = transferId;
            this.conversationId = conversationId;
            this.fMailItem = fMailItem;
            this.mailActions = this.fMailItem.MailActionManager.MailActions;
            this.fileAttachments = fileAttachments;
            this.transferRecipients = transferRecipients;
            this.progressReporter = progressReporter;
            this.progress = progress;
        }

        public async System.Threading.Tasks.Task<Result<TransferModel>> Process()
        {
            // A null subject is replaced by a single space before the preparer, HTML and metadata
            // steps read the mail item, so none of them sees null.
            if(fMailItem.MailItem.Subject == null)
            {
                fMailItem.MailItem.Subject = " ";
            }
            AttachmentUploadPreparer attachmentPrepper = new AttachmentUploadPreparer(this.fMailItem.MailItem, fileAttachments, progressReporter, progress, transferId);
            Result<AttachmentModel> resultAttachmentUpload = attachmentPrepper.PrepareAttachmentModel();
            if (resultAttachmentUpload.IsError())
            {
                return Result<TransferModel>.Error(resultAttachmentUpload.GetErrorMessage());
            }
            attachmentModel = resultAttachmentUpload.GetValue();

            // Cleared on each run, so mails without ENCRYPT or SEND_NTA7516 pass null HTML to the
            // metadata rather than HTML left over from an earlier run.
            htmlContent = null;
            if (mailActions.Contains(MailAction.ENCRYPT) || mailActions.Contains(MailAction.SEND_NTA7516))
            {
                HtmlManipulator htmlManipulator = new HtmlManipulator(fMailItem.MailItem, attachmentModel.Files, conversationId, transferId);
                Result<string> resultHtml = htmlManipulator.CreateHtml();
                if (resultHtml.IsSuccess())
                {
                    htmlContent = resultHtml.GetValue();
                }
                else
                {
                    EventLogger.LogError("The html result is not successful: " + resultHtml.GetErrorMessage(), transferId);
                    return Result<TransferModel>.Error(resultHtml.GetErrorMessage());
                }
            }

            // The TransferModel is returned only on success; on failure only the upload's error
            // message reaches the caller.
            Result<string> resultAPIPost = await Upload();
            TransferModel transferModel = new TransferModel(transferId, transferRecipients, conversationId);
            if (resultAPIPost.IsSuccess())
            {
                return Result<TransferModel>.Success(transferModel);
            }
            else
            {
                return Result<TransferModel>.Error(resultAPIPost.GetErrorMessage());
            }
        }

        private async System.Threading.Tasks.Task<Result<string>> Upload()
        {
            MetadataCreator metadataCreator = new MetadataCreator(mailActions,
             fMailItem, transferId, conversationId, attachmentModel.Files, transferRecipients, htmlContent);
            metadata = metadataCreator.CreateEncryptedMetadata();
            // The progress reporter supplies the cancellation token and the IProgress sink
            // supplies progress, so the caller's progress objects cover this upload.
            UploadManager uploadManager = new UploadManager(new UploadModel(attachmentModel, metadata, transferId), progress, progressReporter.GetCancellationToken());

            Result<string> postResult = await uploadManager.upload(EndPoint.SEND_OUTLOOK_TRANSFER);
            // An error is re-wrapped with only its message; a success is returned unchanged with
            // the post's value.
            if (postResult.IsError())
            {
                return Result<string>.Error(postResult.GetErrorMessage());
            }

            return postResult;
        }
    }
}
