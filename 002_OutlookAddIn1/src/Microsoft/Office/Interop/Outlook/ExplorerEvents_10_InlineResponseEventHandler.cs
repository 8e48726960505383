namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ExplorerEvents_10_InlineResponseEventHandler delegate.
    /// </summary>
    /// <param name="Item">
    /// The Item param in ExplorerEvents_10_InlineResponseEventHandler.
    /// </param>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_InlineResponseEventHandler")]
    public delegate void ExplorerEvents_10_InlineResponseEventHandler([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Item);
}
