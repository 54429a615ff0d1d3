/*
 * Declares a COM interface that exposes a script element's text as one read-write BSTR property,
 * so managed code can get and set it on a COM object.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("3050f28b-98b5-11cf-bb82-00aa00bdce0b")]
    public interface IHTMLScriptElement
    {
        [DispId(0x3ee)]
        string text
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ee)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter uses the same dispatch id as the getter, so both reach one property.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ee)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
