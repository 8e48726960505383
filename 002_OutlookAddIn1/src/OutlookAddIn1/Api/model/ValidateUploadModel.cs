/*
 * Carries a language code and a list of file metadata; only the constructor sets them, because
 * both setters are private.
 */
using System.Collections.Generic;

namespace OutlookAddIn1.Api.model
{
    public class ValidateUploadModel
    {
        public string lang { get; private set; }
        public List<FileMetadata> fileMetadataList { get; private set; }

        public ValidateUploadModel(string language, List<FileMetadata> fileMetadataList)
        {
            this.lang = language;
            this.fileMetadataList = fileMetadataList;
        }
    }
}
