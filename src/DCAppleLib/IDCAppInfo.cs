/*
 * Declares the COM interface for the host application's information. It exposes only the read-only
 * FullXML string, which is marshalled as a BSTR.
 */
namespace DCAppleLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("66EFE87C-B962-439E-BB3D-093AD0EFCE9F"), CompilerGenerated, TypeIdentifier]
    [ComImport]
    public interface IDCAppInfo
    {
        [DispId(5)]
        string FullXML { [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
