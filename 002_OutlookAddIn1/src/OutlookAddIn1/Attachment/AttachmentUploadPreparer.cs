using OutlookAddIn1.GeneratorFile;
using OutlookAddIn1.Progress;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Restore;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// Turns the attachments of a mail into the files of an upload. Inline images stay in the
    /// mail. A ribbon placeholder (an empty attachment whose display name is the full path of a
    /// large file) is replaced by the file on disk; every other attachment is saved to the temp
    /// folder. The server checks each file by name and sniffed MIME type.
    /// </summary>
    public class AttachmentUploadPreparer
    {
        private readonly Outlook.MailItem mailItem;
        private readonly List<string> fileAttachments;
        private readonly ProgressReporter progressReporter;
        private readonly IProgress<ProgressModel> progress;
        private readonly string transferId;

        public AttachmentUploadPreparer(Outlook.MailItem mailItem, List<string> fileAttachments, ProgressReporter progressReporter, IProgress<ProgressModel> progress, string transferId)
        {
            this.mailItem = mailItem;
            this.fileAttachments = fileAttachments ?? new List<string>();
            this.progressReporter = progressReporter;
            this.progress = progress;
            this.transferId = transferId;
        }

        public AttachmentUploadPreparer(Outlook.MailItem mailItem, List<string> fileAttachments, string transferId)
            : this(mailItem, fileAttachments, null, null, transferId)
        {
        }

        /// <summary>
        /// Stops at the first file the server refuses and returns its message; a file that cannot
        /// be read or saved gives Text.prepareAttachmentsError.
        /// </summary>
        public Result<AttachmentModel> PrepareAttachmentModel()
        {
            try
            {
                Generator.CreateTempDirectory();
                string htmlBody = mailItem.HTMLBody;
                string sender = Sender.Sender.Instance.GetEmailAddres();
                List<UploadFile> files = new List<UploadFile>();

                foreach (Outlook.Attachment attachment in mailItem.Attachments)
                {
                    if (MailUtil.IsInDefaultSkipList(htmlBody, attachment))
                    {
                        EventLogger.LogDebug("Skipping inline attachment: " + attachment.DisplayName, transferId);
                        continue;
                    }

                    UploadFile file = fileAttachments.Contains(attachment.DisplayName)
                        ? new UploadFile(Path.GetFileName(attachment.DisplayName), attachment.DisplayName)
                        : SaveToTempFolder(attachment);

                    string mime = Mime.GetMimeFromFile(file.Path);
                    ValidationResult check = APIManager.CheckFile(sender, file.Filename, mime).Result;
                    if (!check.IsValid())
                    {
                        EventLogger.LogInfo("The server refused attachment " + file.Filename + ": " + check.GetErrorMessage(), transferId);
                        return Result<AttachmentModel>.Error(check.GetErrorMessage());
                    }
                    files.Add(file);
                }

                AttachmentModel attachmentModel = new AttachmentModel(files);
                progressReporter?.SetTotalFileSize(attachmentModel.GetTotalFileSize());
                return Result<AttachmentModel>.Success(attachmentModel);
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not prepare the attachments: " + e.Message + e.StackTrace, transferId);
                return Result<AttachmentModel>.Error(Text.prepareAttachmentsError);
            }
        }

        /// <summary>
        /// Saves the attachment under its own name, made safe for the file system and numbered
        /// when that name is taken; the server still gets the attachment's own file name.
        /// </summary>
        private UploadFile SaveToTempFolder(Outlook.Attachment attachment)
        {
            string fileName = attachment.FileName;
            string safeName = MailUtil.RemoveSpecialCharacters(fileName);
            if (string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(safeName)))
            {
                safeName = "attachment" + safeName;
            }

            string path = Path.Combine(FileLocations.FC_TEMP_FOLDER, safeName);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(FileLocations.FC_TEMP_FOLDER, Path.GetFileNameWithoutExtension(safeName) + " (" + i + ")" + Path.GetExtension(safeName));
            }

            attachment.SaveAsFile(path);
            EventLogger.LogDebug("Saved attachment " + fileName + " to " + path, transferId);
            return new UploadFile(fileName, path);
        }
    }
}
