namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The ExplorerEvents_10_InlineResponseCloseEventHandler delegate.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ExplorerEvents_10_InlineResponseCloseEventHandler")]
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();
}
