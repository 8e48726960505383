namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_PropertyChangeEventHandler delegate.
    /// </summary>
    /// <param name="Name">
    /// The Name param in ItemEvents_10_PropertyChangeEventHandler.
    /// </param>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_PropertyChangeEventHandler")]
    public delegate void ItemEvents_10_PropertyChangeEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
}
