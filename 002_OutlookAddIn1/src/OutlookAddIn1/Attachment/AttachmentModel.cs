/*
 * Holds the list of prepared upload files for one transfer and sums their sizes; the list is kept
 * by reference, so later changes the caller makes to it show up in the total.
 */
using OutlookAddIn1.Utilities;
using System.Collections.Generic;

namespace OutlookAddIn1.Attachment
{
    public class AttachmentModel
    {
        public List<UploadFile> Files { get; private set; }

        public AttachmentModel(List<UploadFile> files)
        {
            this.Files = files;
            EventLogger.LogList("Constructing new AttachmentModel, with files: ", files);
        }

        public long GetTotalFileSize()
        {
            long size = 0;
            foreach (UploadFile file in Files)
            {
                size += file.Size;
            }
            EventLogger.LogDebug("Retrieve total File Size: " + size);
            return size;
        }
    }
}
