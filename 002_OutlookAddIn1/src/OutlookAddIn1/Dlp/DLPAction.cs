namespace OutlookAddIn1.Dlp
{
    /// <summary>
    /// What to do when a DLP rule matches. The order matters: the strictest action has the lowest
    /// value, so sorting a list of actions puts the one to take first. Stored in the registry by
    /// name, never by number.
    /// </summary>
    public enum DLPAction
    {
        BLOCK,
        ENCRYPT,
        WARN,
        LOG,
        DISABLED
    }
}
