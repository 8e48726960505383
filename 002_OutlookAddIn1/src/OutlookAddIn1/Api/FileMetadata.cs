namespace OutlookAddIn1.Api
{
    /// <summary>
    /// Name and size in bytes of one file of a transfer, as the server reads it. Under default
    /// Json.NET serialization the lower-case property names become the JSON keys.
    /// </summary>
    public class FileMetadata
    {
        public string filename { get; private set; }
        public long size { get; private set; }

        public FileMetadata(string filename, long size)
        {
            this.filename = filename;
            this.size = size;
        }
    }
}
