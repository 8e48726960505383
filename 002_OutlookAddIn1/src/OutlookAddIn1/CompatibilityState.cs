namespace OutlookAddIn1
{
    /// <summary>
    /// The server's verdict on this add-in's version (mailPluginSettings.jsp, element
    /// compatibilityState). The names are the server's texts; an unknown text parses to 0, so 0 is
    /// the neutral state.
    /// </summary>
    public enum CompatibilityState
    {
        COMPATIBLE = 0,
        UPDATE_RECOMMENDED,
        UPDATE_REQUIRED
    }
}
