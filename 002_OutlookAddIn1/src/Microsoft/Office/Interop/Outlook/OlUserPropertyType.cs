namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The OlUserPropertyType Enumeration.
    /// </summary>
    public enum OlUserPropertyType
    {
    
        /// <summary>
        /// The olOutlookInternal member.
        /// </summary>
        olOutlookInternal = 0,
    
        /// <summary>
        /// The olText member.
        /// </summary>
        olText = 1,
    
        /// <summary>
        /// The olNumber member.
        /// </summary>
        olNumber = 3,
    
        /// <summary>
        /// The olDateTime member.
        /// </summary>
        olDateTime = 5,
    
        /// <summary>
        /// The olYesNo member.
        /// </summary>
        olYesNo = 6,
    
        /// <summary>
        /// The olDuration member.
        /// </summary>
        olDuration = 7,
    
        /// <summary>
        /// The olKeywords member.
        /// </summary>
        olKeywords = 11,
    
        /// <summary>
        /// The olPercent member.
        /// </summary>
        olPercent = 12,
    
        /// <summary>
        /// The olCurrency member.
        /// </summary>
        olCurrency = 14,
    
        /// <summary>
        /// The olFormula member.
        /// </summary>
        olFormula = 18,
    
        /// <summary>
        /// The olCombination member.
        /// </summary>
        olCombination = 19,
    
        /// <summary>
        /// The olInteger member.
        /// </summary>
        olInteger = 20,
    
        /// <summary>
        /// The olEnumeration member.
        /// </summary>
        olEnumeration = 21,
    
        /// <summary>
        /// The olSmartFrom member.
        /// </summary>
        olSmartFrom = 22,
    }
}
