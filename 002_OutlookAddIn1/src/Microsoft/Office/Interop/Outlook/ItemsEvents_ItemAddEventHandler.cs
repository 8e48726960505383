namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemsEvents_ItemAddEventHandler delegate.
    /// </summary>
    /// <param name="Item">
    /// The Item param in ItemsEvents_ItemAddEventHandler.
    /// </param>
    public delegate void ItemsEvents_ItemAddEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item);
}
