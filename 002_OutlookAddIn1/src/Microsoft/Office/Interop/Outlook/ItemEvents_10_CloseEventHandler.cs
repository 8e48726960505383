namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_CloseEventHandler delegate.
    /// </summary>
    /// <param name="Cancel">
    /// The Cancel param in ItemEvents_10_CloseEventHandler.
    /// </param>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_CloseEventHandler")]
    public delegate void ItemEvents_10_CloseEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
}
