namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_CloseEventHandler delegate.
    /// </summary>
    /// <param name="Cancel">
    /// The Cancel param in ItemEvents_10_CloseEventHandler.
    /// </param>
    public delegate void ItemEvents_10_CloseEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
}
