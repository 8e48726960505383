namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The InspectorsEvents_NewInspectorEventHandler delegate.
    /// </summary>
    /// <param name="Inspector">
    /// The Inspector param in InspectorsEvents_NewInspectorEventHandler.
    /// </param>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.InspectorsEvents_NewInspectorEventHandler")]
    public delegate void InspectorsEvents_NewInspectorEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Inspector Inspector);
}
