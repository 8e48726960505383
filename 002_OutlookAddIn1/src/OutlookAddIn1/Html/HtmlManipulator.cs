/*
 * Rewrites an Outlook mail's HTML body so that inline images referenced as cid: links are embedded
 * directly as base64 data URIs. CreateHtml is the public entry point: it delegates to
 * CreateHtmlContent and turns any error result or thrown exception into a logged error Result.
 * CreateHtmlContent first makes sure a .msg copy of the message exists in the temp folder. It then
 * walks the attachments, saving each inline image to disk, loading it through System.Drawing and
 * substituting its encoded bytes into the HTML. GetMimeType supplies the media type for each data
 * URI from the image's matching decoder.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn1.Restore;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using OutlookAddIn1.Attachment;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1.Html {
    public class HtmlManipulator {
        readonly MailItem mailItem;
        readonly List<UploadFile> attachments;
        readonly string conversationId;
        readonly string transferId;

        public HtmlManipulator(MailItem mailItem, List<UploadFile> attachments, string conversationId, string transferId) {
            this.mailItem = mailItem;
            this.attachments = attachments;
            this.conversationId = conversationId;
            this.transferId = transferId;
        }

        /// <summary>
        /// Fixes broken inline images. Base64 encode the inline images and place them in the src-attribute. This fixes the Outlook problem.
        /// </summary>
        public Result<string> CreateHtml() {
            Result<string> htmlResult;
            try {

                // An error from building the content is logged and re-wrapped with its own
                // message, while an unexpected exception is replaced by the generic
                // encryption-failed text.
                htmlResult = CreateHtmlContent();
                if (htmlResult.IsError()) {
                    EventLogger.LogError("HtmlResult is error: " + htmlResult.GetErrorMessage(), "");
                    return Result<string>.Error(htmlResult.GetErrorMessage());
                }
                return htmlResult;

            } catch (Exception e) {
                EventLogger.LogError(e.StackTrace + e.Message, transferId);
                return Result<string>.Error(Properties.Text.errorMessageEncryptionFailed);
            }
        }

        Result<string> CreateHtmlContent() {
            // The copy is saved under a fixed name and only when that file is missing, so a copy
            // left by an earlier call is reused and not overwritten.
            string filePath = FileLocations.FC_TEMP_FOLDER + "CaldeDor_message_copy.msg";
            if (!File.Exists(filePath)) {
                EventLogger.LogDebug("Copy of message has not been saved yet, trying to save a copy at: " + filePath, "");

                try {
                    mailItem.SaveAs(filePath, OlSaveAsType.olMSG);
                } catch (Exception e) {
                    EventLogger.LogError(e.Message + e.StackTrace, "");
                    return Result<string>.Error("Failed to save a copy of the message");
                }               
            }

            string html = mailItem.HTMLBody;
            foreach (Outlook.Attachment attachment in mailItem.Attachments) {
                if (MailUtil.IsInlineImage(html, attachment)) {
                    try {
                        // The item is saved only while it has no EntryID, as the existing note
                        // explains.
                        if (string.IsNullOrEmpty(mailItem.EntryID)) {
                            mailItem.Save(); // The property mailItem.EntryID will be null if the message has not been saved
                        }
                        
                        string imgPath = FileLocations.FC_TEMP_FOLDER + attachment.FileName;
                        attachment.SaveAsFile(imgPath);
                        // The value read here is matched against the "cid:" references in the
                        // HTML, so it is the key that links this attachment to its img tags.
                        string contentId = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
                        string imgBase64String = "";
                        using (Image image = Image.FromFile(imgPath)) {
                            using (MemoryStream stream = new MemoryStream()) {
                                image.Save(stream, image.RawFormat);
                                imgBase64String = Convert.ToBase64String(stream.ToArray());
                            }
                            string mimeType = GetMimeType(image);
                            // Every match is replaced, so for a PNG with content id logo,
                            // src="cid:logo" becomes src="data:image/png;base64, ...". Because
                            // html is carried through the loop, each image builds on the earlier
                            // replacements.
                            html = System.Text.RegularExpressions.Regex.Replace(html, "(cid:" + contentId + ")", "data:" + mimeType + ";base64, " + imgBase64String);
                        }
                    } catch (Exception e) {
                        // A single failing image aborts the whole conversion instead of returning
                        // partly rewritten HTML.
                        EventLogger.LogError(e.StackTrace + e.Message, transferId);
                        return Result<string>.Error("Failed to save all inline images");
                    }
                }
            }
            EventLogger.LogDebug("Created Html content.", "");
            return Result<string>.Success(html);
        }

        /// <summary>
        /// Gets the MimeType of the given image to be used for the inline images to be properly rendered on all e-mail clients. We do this with the base64 encoded message body. 
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        String GetMimeType(Image image) {
            string mimeType = "";
            ImageFormat imgFormat = image.RawFormat;
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            ImageCodecInfo codec = null;
            // The loop never breaks, so if several decoders share the format id the last one wins;
            // with no match the MIME type stays an empty string.
            for (int i = 0; i < codecs.Length; i++) {
                if (codecs[i].FormatID == imgFormat.Guid) {
                    codec = codecs[i];
                }
            }
            if (codec != null) {
                mimeType = codec.MimeType;
            }
            EventLogger.LogDebug("Retrieved MimeType: " + mimeType, "");
            return mimeType;
        }

    }
}
