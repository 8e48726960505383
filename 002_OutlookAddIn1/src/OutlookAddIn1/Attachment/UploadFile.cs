using System.IO;

namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// One file to upload: the name the server gets, the local file the upload reads, and its
    /// size in bytes as measured on disk when the UploadFile is made.
    /// </summary>
    public class UploadFile
    {
        public string Filename { get; private set; }
        public string Path { get; private set; }
        public long Size { get; private set; }

        public UploadFile(string filename, string path)
        {
            this.Filename = filename;
            this.Path = path;
            this.Size = new FileInfo(path).Length;
        }

        public override string ToString()
        {
            return Filename + " (" + Size + " bytes, " + Path + ")";
        }
    }
}
