/*
 * Declares the COM interface for one node of the setup document, exposing its Name and its numeric
 * ObjectType. The settings control copies both when a node is selected, and treats a node as a
 * field only when ObjectType equals Consts.DCO_FIELD.
 */
namespace TDCOLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, Guid("97AB3418-FAB9-4E3C-97B8-A734991FCA04"), TypeIdentifier]
    [ComImport]
    public interface IDCOSetupNode
    {
        [DispId(3)]
        string Name { [DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(4)]
        int ObjectType { [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
    }
}
