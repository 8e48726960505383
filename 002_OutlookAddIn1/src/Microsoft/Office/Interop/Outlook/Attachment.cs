/*
 * Describes a single Outlook attachment as a COM interface: a display name that can be changed, a
 * read-only file name, its size, a property accessor, and operations to save it to a path or
 * delete it. Every member is carried out by the runtime calling into the Outlook object. Failures
 * such as a bad save path therefore come from Outlook and reach managed code as COM exceptions.
 * Instances are reached through the Attachments collection's indexer or its Add method, and this
 * type is also passed to the before-attachment-save event delegate.
 */
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The Attachment interface.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("00063007-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface Attachment
    {
    
        /// <summary>
        /// Gets or sets DisplayName.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
        string DisplayName
        {
            // DisplayName and FileName are separate members with separate DispIds, and only
            // DisplayName can be set through this interface. DispId 12289 does not clash with
            // MAPIFolder.Name, since ids are scoped to each interface.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
            get;
            // The value is marshalled in as a BSTR; this interface offers no way to change
            // FileName.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    
        /// <summary>
        /// Gets FileName.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(14084)]
        string FileName
        {
            // FileName is read-only and comes back as a BSTR converted to a managed string.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispIdAttribute(14084)]
            get;
        }
    
        /// <summary>
        /// The Delete method.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(105)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Delete();
    
        /// <summary>
        /// The SaveAsFile method.
        /// </summary>
        /// <param name="Path">
        /// The Path param in SaveAsFile.
        /// </param>
        [global::System.Runtime.InteropServices.DispIdAttribute(104)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveAsFile([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Path);
    
        /// <summary>
        /// Gets PropertyAccessor.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64253)]
        PropertyAccessor PropertyAccessor
        {
            // This getter has the same DispId as AddressEntry.PropertyAccessor. The returned
            // pointer is wrapped as a PropertyAccessor runtime callable wrapper.
            [global::System.Runtime.InteropServices.DispIdAttribute(64253)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// Gets Size.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64489)]
        int Size
        {
            // Size is returned as a plain 32-bit int with no marshalling attribute, so nothing is
            // converted beyond copying the integer.
            [global::System.Runtime.InteropServices.DispIdAttribute(64489)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
}
