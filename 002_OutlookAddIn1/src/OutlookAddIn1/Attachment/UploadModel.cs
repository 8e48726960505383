using System.Collections.Generic;

namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// What one upload sends: the files of the AttachmentModel, the metadata fields and the
    /// transfer id.
    /// </summary>
    public class UploadModel
    {
        public List<UploadFile> Files { get; private set; }
        public Dictionary<string, string> Metadata { get; private set; }
        public string TransferId { get; private set; }

        public UploadModel(AttachmentModel attachmentModel, Dictionary<string, string> metadata, string transferId)
        {
            this.Files = attachmentModel.Files;
            this.Metadata = metadata;
            this.TransferId = transferId;
        }
    }
}
