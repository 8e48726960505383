/*
 * Sends a mail through the NTA 7516 route. Process prepares the attachment model, always builds
 * the HTML body, and then calls UploadNta. UploadNta creates NTA-only metadata from the mail, file
 * count, recipients and HTML, and posts it with the attachments to the NTA7516_SEND endpoint.
 * Fields carry the model, HTML, metadata and upload manager from one step to the next, so the
 * helpers rely on Process having set them. Unlike the general processor, this path passes no
 * progress reporter or cancellation token.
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
using System.Linq;

namespace OutlookAddIn1.Attachment
{
    public class NtaAttachmentProcessor
    {
        private Dictionary<string, string> metadata;
        private AttachmentModel attachmentModel;
        private string htmlContent;
        private UploadModel uploadModel;
        private UploadManager uploadManager;

        private string transferId;
        private string conversationId;
        private CaldeDorMailItem FMailItem;

        private List<string> fileAttachments;
        private List<TransferRecipient> transferRecipients;

        public NtaAttachmentProcessor(string transferId, string conversationId, CaldeDorMailItem fMailItem,
          List<string> fileAttachments, List<TransferRecipient> transferRecipients)
        {
            this.transferId = transferId;
            this.conversationId = conversationId;
            this.FMailItem = fMailItem;
            this.fileAttachments = fileAttachments;
            this.transferRecipients = transferRecipients;
        }

        public async System.Threading.Tasks.Task<Result<string>> Process()
        {
            // A blank subject stands in for null before the mail item is handed to the preparer,
            // the HTML builder and the metadata creator.
            if(FMailItem.MailItem.Subject == null) 
            {
                FMailItem.MailItem.Subject = " ";
            }
            AttachmentUploadPreparer attachmentPrepper = new AttachmentUploadPreparer(this.FMailItem.MailItem, fileAttachments, transferId);
            Result<AttachmentModel> resultAttachmentUpload = attachmentPrepper.PrepareAttachmentModel();
            if (resultAttachmentUpload.IsError())
            {
                return Result<string>.Error(resultAttachmentUpload.GetErrorMessage());
            }
            attachmentModel = resultAttachmentUpload.GetValue();

            // HTML is built on every run here, not only for certain mail actions, and a failure
            // stops the send before any upload.
            HtmlManipulator htmlManipulator = new HtmlManipulator(FMailItem.MailItem, attachmentModel.Files, conversationId, transferId);
            Result<string> resultHtml = htmlManipulator.CreateHtml();
            if (resultHtml.IsSuccess( ))
            {
                htmlContent = resultHtml.GetValue();
            }
            else
            {
                EventLogger.LogError("The html result is not successful: " + resultHtml.GetErrorMessage(), transferId);
                return Result<string>.Error(resultHtml.GetErrorMessage());
            }

            // A failed upload is handed on, so the caller shows its message and keeps the draft.
            Result<string> resultUpload = await UploadNta();
            if (resultUpload.IsError())
            {
                return resultUpload;
            }

            // The caller gets a fixed success string, not the value returned by the upload.
            return Result<string>.Success("Succes");
        }

        private async System.Threading.Tasks.Task<Result<string>> UploadNta()
        {
            Result<string> resultUpload = null;

            // Create metadata for nta based on the sent email
            NtaMetadataCreator metadataCreator = new NtaMetadataCreator(FMailItem, attachmentModel.Files.Count,
                transferRecipients, conversationId, transferId, htmlContent);
            EventLogger.LogDebug("Created NTAMetadataCreator");

            // if the email doesn't need to be encrypted, only NTA
            metadata = metadataCreator.CreateNTAOnlyMetadata();
            uploadManager = CreateUploadManager(metadata, transferId);

            resultUpload = await PerformUploadAsync(uploadManager, EndPoint.NTA7516_SEND);

            if (resultUpload.IsError())
            {
                return Result<string>.Error(resultUpload.GetErrorMessage());
            }
            // Set only after a successful upload, so a failed send leaves the mail item unmarked.
            FMailItem.IsSentThroughNTA = true;

            return resultUpload;
        }

        private async System.Threading.Tasks.Task<Result<string>> PerformUploadAsync(UploadManager manager, EndPoint endpoint)
        {
            return await manager.upload(endpoint);
        }

        private UploadManager CreateUploadManager(Dictionary<string, string> metadata, string transferId)
        {
            // The model is also kept in a field; the manager is built without progress or
            // cancellation arguments.
            uploadModel = new UploadModel(attachmentModel, metadata, transferId);
            return new UploadManager(uploadModel);
        }
    }
}
