/*
 * Exposes the attachment collection of an Outlook item: the number of entries, access to one entry
 * by index, and Add to attach a new one. Because the interface derives from IEnumerable, callers
 * can walk it with foreach as well as by index. Add takes the source as a VARIANT plus three
 * optional VARIANT arguments. When C# callers omit an optional argument, Type.Missing is passed
 * and Outlook applies its own default. The Type argument takes OlAttachmentType values; for
 * example, olByValue is 1.
 */
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The Attachments interface.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("0006303C-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface Attachments : IEnumerable
    {
    
        /// <summary>
        /// Gets Count.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(80)]
        int Count
        {
            // The getter goes to the Outlook object on each access; this interface caches nothing.
            [global::System.Runtime.InteropServices.DispIdAttribute(80)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// Gets this.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)]
        Attachment this[[global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
        {
            // The index is sent as a VARIANT (UnmanagedType.Struct), so the caller passes a boxed
            // value such as an int. Outlook collections are numbered from 1, so an index of 0 does
            // not select the first attachment.
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// The Add method.
        /// </summary>
        /// <param name="Source">
        /// The Source param in Add.
        /// </param>
        /// <param name="Type">
        /// The Type param in Add.
        /// </param>
        /// <param name="Position">
        /// The Position param in Add.
        /// </param>
        /// <param name="DisplayName">
        /// The DisplayName param in Add.
        /// </param>
        /// <returns>
        /// Returns a Attachment type value.
        /// </returns>
        [global::System.Runtime.InteropServices.DispIdAttribute(101)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        Attachment Add([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Source, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Type, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Position, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object DisplayName);
    }
}
