namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_BeforeAttachmentSaveEventHandler delegate.
    /// </summary>
    /// <param name="Attachment">
    /// The Attachment param in ItemEvents_10_BeforeAttachmentSaveEventHandler.
    /// </param>
    /// <param name="Cancel">
    /// The Cancel param in ItemEvents_10_BeforeAttachmentSaveEventHandler.
    /// </param>
    public delegate void ItemEvents_10_BeforeAttachmentSaveEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Attachment Attachment, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
}
