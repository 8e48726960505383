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
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ApplicationEvents_11_ItemSendEventHandler")]
    public delegate void ApplicationEvents_11_ItemSendEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
}
