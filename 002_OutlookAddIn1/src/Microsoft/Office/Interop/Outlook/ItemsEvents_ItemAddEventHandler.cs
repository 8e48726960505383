namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemsEvents_ItemAddEventHandler delegate.
    /// </summary>
    /// <param name="Item">
    /// The Item param in ItemsEvents_ItemAddEventHandler.
    /// </param>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemsEvents_ItemAddEventHandler")]
    public delegate void ItemsEvents_ItemAddEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item);
}
