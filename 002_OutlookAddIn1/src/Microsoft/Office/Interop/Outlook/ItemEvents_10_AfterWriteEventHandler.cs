namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ItemEvents_10_AfterWriteEventHandler delegate.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_AfterWriteEventHandler")]
    public delegate void ItemEvents_10_AfterWriteEventHandler();
}
