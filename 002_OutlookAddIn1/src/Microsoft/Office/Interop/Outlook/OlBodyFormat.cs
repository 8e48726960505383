namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlBodyFormat Enumeration.
    /// </summary>
    public enum OlBodyFormat
    {
    
        /// <summary>
        /// The olFormatUnspecified member.
        /// </summary>
        olFormatUnspecified = 0,
    
        /// <summary>
        /// The olFormatPlain member.
        /// </summary>
        olFormatPlain = 1,
    
        /// <summary>
        /// The olFormatHTML member.
        /// </summary>
        olFormatHTML = 2,
    
        /// <summary>
        /// The olFormatRichText member.
        /// </summary>
        olFormatRichText = 3,
    }
}
