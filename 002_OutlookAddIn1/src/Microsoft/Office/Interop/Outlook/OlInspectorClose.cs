namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlInspectorClose Enumeration.
    /// </summary>
    public enum OlInspectorClose
    {
    
        /// <summary>
        /// The olSave member.
        /// </summary>
        olSave = 0,
    
        /// <summary>
        /// The olDiscard member.
        /// </summary>
        olDiscard = 1,
    
        /// <summary>
        /// The olPromptForSave member.
        /// </summary>
        olPromptForSave = 2,
    }
}
