namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ExplorerEvents_10_InlineResponseEventHandler delegate.
    /// </summary>
    /// <param name="Item">
    /// The Item param in ExplorerEvents_10_InlineResponseEventHandler.
    /// </param>
    public delegate void ExplorerEvents_10_InlineResponseEventHandler([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item);
}
