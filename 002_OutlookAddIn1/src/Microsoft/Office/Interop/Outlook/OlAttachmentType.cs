namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlAttachmentType Enumeration.
    /// </summary>
    public enum OlAttachmentType
    {
    
        /// <summary>
        /// The olByValue member.
        /// </summary>
        olByValue = 1,
    
        /// <summary>
        /// The olByReference member.
        /// </summary>
        olByReference = 4,
    
        /// <summary>
        /// The olEmbeddeditem member.
        /// </summary>
        olEmbeddeditem = 5,
    
        /// <summary>
        /// The olOLE member.
        /// </summary>
        olOLE = 6,
    }
}
