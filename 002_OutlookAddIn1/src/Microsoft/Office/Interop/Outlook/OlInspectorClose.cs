namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlInspectorClose Enumeration.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlInspectorClose")]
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
