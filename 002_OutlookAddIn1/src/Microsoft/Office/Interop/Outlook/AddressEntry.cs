/*
 * Gives managed code access to an Outlook address entry: an address that can be read and written,
 * lookups that return the matching contact, Exchange user or Exchange distribution list, the
 * entry's user type, and a property accessor. No member has a managed body. Each getter, setter
 * and method is marked InternalCall with the runtime code type, so the runtime forwards the call
 * to the COM object behind the reference. Callers get an instance from Outlook rather than
 * constructing one. The lookup methods hand back further COM objects of the interface types
 * declared in this namespace.
 */
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The AddressEntry interface.
    /// </summary>
    [global::System.Runtime.InteropServices.GuidAttribute("0006304B-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ComImport()]
    public interface AddressEntry
    {
    
        /// <summary>
        /// Gets or sets Address.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(12291)]
        string Address
        {
            // The string arrives as a COM BSTR and is converted to a managed string. The getter
            // and setter carry the same DispId 12291, which pairs the property get and put under
            // one dispatch member.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12291)]
            get;
            // The new value is marshalled in only, as a BSTR; nothing flows back to the caller
            // through the setter.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [global::System.Runtime.InteropServices.DispIdAttribute(12291)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    
        /// <summary>
        /// The GetContact method.
        /// </summary>
        /// <returns>
        /// Returns a ContactItem type value.
        /// </returns>
        [global::System.Runtime.InteropServices.DispIdAttribute(64240)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        ContactItem GetContact();
    
        /// <summary>
        /// The GetExchangeUser method.
        /// </summary>
        /// <returns>
        /// Returns a ExchangeUser type value.
        /// </returns>
        [global::System.Runtime.InteropServices.DispIdAttribute(64241)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        ExchangeUser GetExchangeUser();
    
        /// <summary>
        /// Gets AddressEntryUserType.
        /// </summary>
        /// <remarks>
        /// OlAddressEntryUserType
        /// </remarks>
        [global::System.Runtime.InteropServices.DispIdAttribute(64242)]
        OlAddressEntryUserType AddressEntryUserType
        {
            // No MarshalAs attribute is needed here because the enum travels as its underlying
            // integer. The values it takes are those of OlAddressEntryUserType.
            [global::System.Runtime.InteropServices.DispIdAttribute(64242)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    
        /// <summary>
        /// The GetExchangeDistributionList method.
        /// </summary>
        /// <returns>
        /// Returns a ExchangeDistributionList type value.
        /// </returns>
        [global::System.Runtime.InteropServices.DispIdAttribute(64239)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        ExchangeDistributionList GetExchangeDistributionList();
    
        /// <summary>
        /// Gets PropertyAccessor.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64253)]
        PropertyAccessor PropertyAccessor
        {
            // The result comes back as a COM interface pointer wrapped for managed use. DispId
            // 64253 also appears on Attachment.PropertyAccessor, which is allowed because dispatch
            // ids only have to be unique within one interface.
            [global::System.Runtime.InteropServices.DispIdAttribute(64253)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
}
