/*
 * Declares the COM interfaces, flag and format enums and blittable structs used to drive an
 * unmanaged title server. The server can list and look up output targets, report target times,
 * create rectangular title regions on a surface, and let each region be placed and fed with shot
 * buffers. Every interface derives only from IUnknown, so calls go through native vtable slots in
 * declaration order. The structs mirror native layouts field by field. CreateTitleRectRegion
 * returns a plain IUnknown object, and casting it to another interface here makes the runtime call
 * QueryInterface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLTitleHelperLib
{
    /// <summary>
    /// With ComImport and InterfaceIsIUnknown, each method maps to the vtable slot after the three
    /// IUnknown slots in declaration order, so reordering or inserting methods would call the wrong
    /// native function.
    /// </summary>
    [ComImport]
    [Guid("AA3504DB-A90F-43E5-BB1B-5AC96C365D57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleServerTargetMgrExt
    {
        /// <summary>
        /// PreserveSig is not set, so the runtime turns a failing HRESULT into an exception, and
        /// the out parameter receives the property value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void get_TargetsCount(out int pVal);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void get_TargetByIndex([In] int TargetNumber, [MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

        /// <summary>
        /// The marshaler copies the returned BSTR into a managed string and frees it; pValid comes
        /// back as a single signed byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void get_TargetInfoByIndex([In] int TargetNumber, [MarshalAs(UnmanagedType.BStr)] out string pTargetName,
            out sbyte pValid);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void get_TargetIndexByName([In] uint LocaleID, [In] [MarshalAs(UnmanagedType.BStr)] string TargetName,
            out int TargetNumber);
    }

    [ComImport]
    [Guid("BB13AEFD-A782-40A3-984C-A14F8927C4EB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleTargetTimes
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetTargetTimes(out uint pRenderGlobalShot, out uint pShowGlobalShot);
    }

    /// <summary>
    /// Values are distinct powers of two, so they combine with |; for example XYPosition | Alfa
    /// gives 5, and All (255) sets every bit through bit 7.
    /// </summary>
    public enum CSLTitleRegionPlacementFlds
    {
        SLTRG_XYPosition = 1,
        SLTRG_ZOrder = 2,
        SLTRG_Alfa = 4,
        SLTRG_ShowLastHalfShot = 8,
        SLTRG_CurrShot = 16,
        SLTRG_ToAlfa = 32,
        SLTRG_All = 255
    }

    public enum CTitleShotDataType
    {
        TitleShotDataType_BGRA,
        TitleShotDataType_BGR,
        TitleShotDataType_UYVY,
        TitleShotDataType_YUY2,
        TitleShotDataType_UYVY_HD,
        TitleShotDataType_YUY2_HD,
        TitleShotDataType_BGRA_Premult,
        TitleShotDataType_BGRA_Flipped,
        TitleShotDataType_BGR_Flipped,
        TitleShotDataType_Y210,
        TitleShotDataType_Y216,
        TitleShotDataType_SL10
    }

    /// <summary>
    /// Four 4-byte fields give a 16-byte struct; the enum marshals as a 32-bit integer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CTitleShotInfo
    {
        public CTitleShotDataType DataType;
        public int ShotNumber;
        public int dx;
        public int dy;
    }

    [ComImport]
    [Guid("468E281A-F147-4C71-8962-82053E4B5F9B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleRegion
    {
        /// <summary>
        /// flds is a bit mask over CSLTitleRegionPlacementFlds naming which CRegionInfo fields to
        /// apply, and prtflds receives a mask back from the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetParameters([In] CSLTitleRegionPlacementFlds flds, out CSLTitleRegionPlacementFlds prtflds,
            [In] ref CRegionInfo pRegionInfo);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetParameters(out CRegionInfo pRegionInfo);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetActive([In] int Active, [In] int Running, [In] int AtShot);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetShotBuff([In] uint cb, [In] uint min_cb, [Out] IntPtr pAddr, out uint rt_cb, [In] int Timeout);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ConfirmShotSize([In] uint skip_cb, [In] uint cb, [In] ref CTitleShotInfo Info);
    }

    [ComImport]
    [Guid("2B63D274-A988-4928-A9BA-75262B3FE28D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleSurface
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateTitleRectRegion([In] [MarshalAs(UnmanagedType.IUnknown)] object pUnkResourceHolder,
            [In] int FifoSize, [In] int MinFifoSize);
    }

    /// <summary>
    /// Pack = 8 keeps the doubles 8-byte aligned: m_DX is at offset 0, m_DY at 4, m_FrameRate at 8,
    /// the two shifts at 16 and 24, and m_UpperFirst at 32, giving 40 bytes after tail padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CTargetParams
    {
        public int m_DX;
        public int m_DY;
        public double m_FrameRate;
        public double m_UpperFieldTimerShift;
        public double m_LowerFieldTimerShift;
        public int m_UpperFirst;
    }

    /// <summary>
    /// Twelve 32-bit fields make a 48-byte struct; SetParameters passes it by reference and
    /// GetParameters fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CRegionInfo
    {
        public int x0;
        public int y0;
        public int x1;
        public int y1;
        public int z;
        public int alfa;
        public int ShowLastHalfShot;
        public int CurrShot;
        public int ToAlfa;
        public int FromAlfaShot;
        public int ToAlfaShot;
        public int GlobalShot;
    }
}
