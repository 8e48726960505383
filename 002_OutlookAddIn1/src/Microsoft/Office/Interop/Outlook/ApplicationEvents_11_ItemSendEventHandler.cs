namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ApplicationEvents_11_ItemSendEventHandler delegate.
    /// </summary>
    /// <param name="Item">
    /// The Item param in ApplicationEvents_11_ItemSendEventHandler.
    /// </param>
    /// <param name="Cancel">
    /// The Cancel param in ApplicationEvents_11_ItemSendEventHandler.
    /// </param>
    public delegate void ApplicationEvents_11_ItemSendEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
}
