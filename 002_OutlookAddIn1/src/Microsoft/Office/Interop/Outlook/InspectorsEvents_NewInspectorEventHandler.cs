namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The InspectorsEvents_NewInspectorEventHandler delegate.
    /// </summary>
    /// <param name="Inspector">
    /// The Inspector param in InspectorsEvents_NewInspectorEventHandler.
    /// </param>
    public delegate void InspectorsEvents_NewInspectorEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Inspector Inspector);
}
