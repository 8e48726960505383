namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_PropertyChangeEventHandler delegate.
    /// </summary>
    /// <param name="Name">
    /// The Name param in ItemEvents_10_PropertyChangeEventHandler.
    /// </param>
    public delegate void ItemEvents_10_PropertyChangeEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
}
