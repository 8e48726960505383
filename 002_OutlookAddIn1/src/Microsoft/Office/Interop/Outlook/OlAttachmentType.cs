namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlAttachmentType Enumeration.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAttachmentType")]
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
