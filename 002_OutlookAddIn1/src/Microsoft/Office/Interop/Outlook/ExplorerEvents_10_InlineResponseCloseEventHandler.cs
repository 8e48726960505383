namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ExplorerEvents_10_InlineResponseCloseEventHandler delegate.
    /// </summary>
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();
}
