namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlBodyFormat Enumeration.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlBodyFormat")]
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
