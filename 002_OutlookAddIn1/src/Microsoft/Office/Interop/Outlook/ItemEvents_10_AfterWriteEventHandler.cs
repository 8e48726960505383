namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_AfterWriteEventHandler delegate.
    /// </summary>
    public delegate void ItemEvents_10_AfterWriteEventHandler();
}
