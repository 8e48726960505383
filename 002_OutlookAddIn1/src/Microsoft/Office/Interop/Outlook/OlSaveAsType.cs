namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlSaveAsType Enumeration.
    /// </summary>
    public enum OlSaveAsType
    {
    
        /// <summary>
        /// The olTXT member.
        /// </summary>
        olTXT = 0,
    
        /// <summary>
        /// The olRTF member.
        /// </summary>
        olRTF = 1,
    
        /// <summary>
        /// The olTemplate member.
        /// </summary>
        olTemplate = 2,
    
        /// <summary>
        /// The olMSG member.
        /// </summary>
        olMSG = 3,
    
        /// <summary>
        /// The olDoc member.
        /// </summary>
        olDoc = 4,
    
        /// <summary>
        /// The olHTML member.
        /// </summary>
        olHTML = 5,
    
        /// <summary>
        /// The olVCard member.
        /// </summary>
        olVCard = 6,
    
        /// <summary>
        /// The olVCal member.
        /// </summary>
        olVCal = 7,
    
        /// <summary>
        /// The olICal member.
        /// </summary>
        olICal = 8,
    
        /// <summary>
        /// The olMSGUnicode member.
        /// </summary>
        olMSGUnicode = 9,
    
        /// <summary>
        /// The olMHTML member.
        /// </summary>
        olMHTML = 10,
    }
}
