namespace Microsoft.Office.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    /// <summary>
    /// These are interop types that the runtime matches to Office's own by GUID. The
    /// GUIDs, DispIds and signatures must stay exactly as Office defines them.
    /// </summary>
    [ComImport()]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl
    {
        /// <summary>
        /// Id
        /// </summary>
        [DispId(1)]
        string Id
        {
            // InternalCall with the Runtime code type means there is no managed body; every call
            // goes to the COM object.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }
        
        /// <summary>
        /// Context
        /// </summary>
        [DispId(2)]
        object Context
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(2)]
            get;
        }
    }
    
    [ComImport()]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// GetCustomUI.
        /// </summary>
        /// <param name="RibbonID">
        /// The RibbonID param in GetCustomUI
        /// </param>
        /// <returns>
        /// Returns a System.String type value.
        /// </returns>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In()] [MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }
    
    [ComImport()]
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {

        /// <summary>
        /// Makes Office query every ribbon callback again before the controls are next shown.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Invalidate();
    }
}
