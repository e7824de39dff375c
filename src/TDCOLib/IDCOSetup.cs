/*
 * Declares the COM interface for the setup document object. Its single XML property reads and
 * writes the whole document as a BSTR string.
 */
namespace TDCOLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("C905CD82-F1BE-4A96-A35A-F5D56F2C82CF"), TypeIdentifier, CompilerGenerated]
    [ComImport]
    public interface IDCOSetup
    {
        [DispId(0x12)]
        string XML { [DispId(0x12)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
