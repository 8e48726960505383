/*
 * Gives managed access to an Outlook folder: its parent, its subfolders, the items it holds, its
 * name and two path strings. Callers navigate by chaining these members, reading Folders to go
 * down or Parent to go up. Each step returns another COM object from Outlook. Name is the only
 * member with a setter; the navigation and path properties are read-only.
 */
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The MAPIFolder interface.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("00063006-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface MAPIFolder
    {
    
        /// <summary>
        /// Gets Parent.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(61441)]
        object Parent
        {
            // Parent is typed as object and marshalled as IDispatch because the object above a
            // folder is not always a folder. Callers must test or cast the result before treating
            // it as a MAPIFolder.
            [global::System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// Gets Folders.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(8451)]
        Folders Folders
        {
            // Returns the subfolder collection as a COM interface pointer, wrapped as a Folders
            // runtime callable wrapper.
            [global::System.Runtime.InteropServices.DispIdAttribute(8451)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// Gets Items.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(12544)]
        Items Items
        {
            // Items is the folder's content collection. It is a separate COM object from the
            // folder, and callers enumerate or watch it in its own right.
            [global::System.Runtime.InteropServices.DispIdAttribute(12544)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
        string Name
        {
            // This getter uses the same DispId 12289 as Attachment.DisplayName, which is fine
            // because the ids only need to be unique within this interface.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
            get;
            // Assigning a value sends the new name to Outlook as a BSTR. Outlook decides whether
            // the rename succeeds, and a refusal comes back as a COM exception.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12289)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    
        /// <summary>
        /// Gets FolderPath.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64120)]
        string FolderPath
        {
            // The attributes here are in a different order from those on Name's getter, but
            // attribute order has no effect; the result is a BSTR turned into a managed string.
            [global::System.Runtime.InteropServices.DispIdAttribute(64120)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    
        /// <summary>
        /// Gets FullFolderPath.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64145)]
        string FullFolderPath
        {
            // FullFolderPath has its own DispId, 64145, and is a separate property from
            // FolderPath, not an alias of it.
            [global::System.Runtime.InteropServices.DispIdAttribute(64145)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
}
