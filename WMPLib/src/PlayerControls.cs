/*
 * Declares managed views of COM interfaces from WMPLib, so that managed code can call playback
 * controls, core player calls, disc menus, settings controls and an edit control, and can read
 * error items. Each interface is ComImport with a fixed Guid, and every method and accessor is
 * marked InternalCall with runtime code type. No managed body exists, and each call is forwarded
 * by runtime-generated stubs to the COM object behind the wrapper. Dual interfaces are reached
 * through vtable slots in declaration order, with DispIds kept for late binding. The slider events
 * interface is dispatch-only and is reached by DispId alone.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace WMPLib
{
    /// <summary>
    /// Declaration order sets the vtable slot order for calls made through this interface, because
    /// it is marked dual and dispatchable. Reordering or inserting members here shifts every
    /// later slot and sends calls to the wrong native method.
    /// </summary>
    [Guid("6F030D25-0890-480F-9775-1F7E40AB5B8E")]
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPControls2 : IWMPControls
    {
        /// <summary>
        /// IndexerName makes this C# indexer appear in metadata as a property named isAvailable, so
        /// callers write controls[bstrItem]. The string is marshaled as a COM BSTR, and the bool
        /// comes back from the native getter; there is no managed setter.
        /// </summary>
        [IndexerName("isAvailable"), DispId(0x3e)]
        bool this[[In, MarshalAs(UnmanagedType.BStr)] string bstrItem] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x33)]
        void play();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x34)]
        void stop();
        [DispId(0x35), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void pause();
        [DispId(0x36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void fastForward();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x37)]
        void fastReverse();
        /// <summary>
        /// The property-level DispId and both accessor DispIds are all 0x38, and late-bound callers
        /// depend on them agreeing. The setter's [In] value is passed to the native object by
        /// value.
        /// </summary>
        [DispId(0x38)]
        double currentPosition { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)] set; }
        [DispId(0x39)]
        string currentPositionString { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x39), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x3a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void next();
        [DispId(0x3b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void previous();
        /// <summary>
        /// DispId(60) is the decimal form of 0x3c, which fills the gap between previous (0x3b) and
        /// currentMarker (0x3d). The mixed radix does not change the numbering. The getter and
        /// setter both marshal the item as a COM interface pointer.
        /// </summary>
        [DispId(60)]
        IWMPMedia currentItem { [return: MarshalAs(UnmanagedType.Interface)] [DispId(60), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] [DispId(60), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        [DispId(0x3d)]
        int currentMarker { [DispId(0x3d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3d)] set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3f)]
        void playItem([In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia);
        [DispId(0x40), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void step([In] int lStep);
    }

    /// <summary>
    /// Restates every IWMPControls2 member, with the same order and DispIds, before adding three
    /// new methods. The runtime does not lay out a ComImport base interface's members inside a
    /// derived interface's vtable. Dropping or reordering the restated members would therefore
    /// shift getAudioLanguageID and the later methods into the wrong native slots.
    /// </summary>
    [Guid("A1D1110E-D545-476A-9A78-AC3E4CB1E6BD")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPControls3 : IWMPControls2
    {
        [IndexerName("isAvailable"), DispId(0x3e)]
        bool this[[In, MarshalAs(UnmanagedType.BStr)] string bstrItem] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x33)]
        void play();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x34)]
        void stop();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x35)]
        void pause();
        [DispId(0x36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void fastForward();
        [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void fastReverse();
        [DispId(0x38)]
        double currentPosition { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)] [param: In] set; }
        [DispId(0x39)]
        string currentPositionString { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x39)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3a)]
        void next();
        [DispId(0x3b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void previous();
        [DispId(60)]
        IWMPMedia currentItem { [DispId(60), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] [DispId(60), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        [DispId(0x3d)]
        int currentMarker { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3d)] get; [param: In] [DispId(0x3d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        [DispId(0x3f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void playItem([In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia);
        [DispId(0x40), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void step([In] int lStep);
        /// <summary>
        /// The three new members use DispIds 0x42, 0x43 and 70 (0x46), skipping 0x44 and 0x45.
        /// Dispatch callers match exact numbers, so the gaps need no placeholder members. Vtable
        /// callers rely only on declaration order.
        /// </summary>
        [DispId(0x42), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getAudioLanguageID([In] int lIndex);
        [DispId(0x43), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAudioLanguageDescription([In] int lIndex);
        /// <summary>
        /// Takes an int language ID by value and returns a BSTR converted to a managed string.
        /// </summary>
        [DispId(70), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getLanguageName([In] int lLangID);
    }

    /// <summary>
    /// A dual interface with two members, close at DispId 3 and launchURL at DispId 12. The URL
    /// string crosses as a BSTR.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("D84CCA99-CCE2-11D2-9ECC-0000F8085981")]
    public interface IWMPCore
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void close();
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void launchURL([In, MarshalAs(UnmanagedType.BStr)] string bstrURL);
    }

    /// <summary>
    /// Restates exactly the two IWMPCore members with identical DispIds and adds nothing, so its
    /// vtable layout matches IWMPCore. Its own Guid is what a cast to this interface asks the COM
    /// object for, so the cast can fail even when a cast to IWMPCore succeeds.
    /// </summary>
    [Guid("BC17E5B7-7561-4C18-BB90-17D485775659")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPCore2 : IWMPCore
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void close();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        void launchURL([In, MarshalAs(UnmanagedType.BStr)] string bstrURL);
    }

    /// <summary>
    /// Keeps close and launchURL first, in the same order as IWMPCore and IWMPCore2, so that
    /// newPlaylist and newMedia land in the next two slots.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("7587C667-628F-499F-88E7-6A6F4E888464")]
    [ComImport]
    public interface IWMPCore3 : IWMPCore2
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void close();
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void launchURL([In, MarshalAs(UnmanagedType.BStr)] string bstrURL);
        /// <summary>
        /// Both string arguments are sent as BSTRs. The returned interface pointer is wrapped as
        /// IWMPPlaylist, so the caller receives a runtime callable wrapper rather than a managed
        /// object.
        /// </summary>
        [DispId(0x29), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylist newPlaylist([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.BStr)] string bstrURL);
        /// <summary>
        /// Returns the native media object for the given URL as an IWMPMedia wrapper. The URL is
        /// marshaled as a BSTR.
        /// </summary>
        [DispId(0x2a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPMedia newMedia([In, MarshalAs(UnmanagedType.BStr)] string bstrURL);
    }

    /// <summary>
    /// InterfaceIsIDispatch means every call goes through IDispatch::Invoke using DispIds 0x139c to
    /// 0x139e. Unlike the dual interfaces above, member order here does not affect which native
    /// method runs.
    /// </summary>
    [Guid("95F45AA4-ED0A-11D2-BA67-0000F80855E6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IWMPCustomSliderCtrlEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x139c)]
        void ondragbegin();
        [DispId(0x139d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ondragend();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x139e)]
        void onpositionchange();
    }

    /// <summary>
    /// Parameterless handler type whose signature matches ondragbegin. ComVisible(false) keeps the
    /// delegate itself out of COM type exposure.
    /// </summary>
    [ComVisible(false)]
    public delegate void IWMPCustomSliderCtrlEvents_ondragbeginEventHandler();

    /// <summary>
    /// Parameterless handler type matching ondragend, also hidden from COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void IWMPCustomSliderCtrlEvents_ondragendEventHandler();

    /// <summary>
    /// Parameterless handler type matching onpositionchange, also hidden from COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void IWMPCustomSliderCtrlEvents_onpositionchangeEventHandler();


    [Guid("8DA61686-4668-4A5C-AE5D-803193293DBE")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPDVD
    {
        /// <summary>
        /// The isAvailable DispId here is 0x3e9 rather than the 0x3e used on the controls
        /// interfaces. DispIds are resolved per interface, so the two never collide.
        /// </summary>
        [IndexerName("isAvailable"), DispId(0x3e9)]
        bool this[[MarshalAs(UnmanagedType.BStr), In] string bstrItem] { [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3eb)]
        void topMenu();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3ec)]
        void titleMenu();
        [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void back();
        [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void resume();
    }

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("BBD6801A-A1D4-4D05-9F2D-29E0024C3FD9")]
    public interface IWMPDolbyDigitalSettingsCtrl
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Any failure HRESULT from the native side
        /// surfaces as a managed exception thrown by the runtime stub.
        /// </summary>
        [DispId(0x173e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void reset();
    }

    [Guid("70E1217C-C617-4CFD-BD8A-69CA2043E70B")]
    [DefaultMember("value")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPEditCtrl
    {
        /// <summary>
        /// Returns the text for nIndex as a BSTR converted to a managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x177c)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getLine([In] int nIndex);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x177d)]
        int getSelectionStart();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x177e)]
        int getSelectionEnd();
        /// <summary>
        /// Both bounds are passed by value. The int results of getSelectionStart and
        /// getSelectionEnd have the same type, so they can be fed straight back in here.
        /// </summary>
        [DispId(0x177f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void setSelection([In] int nStart, [In] int nEnd);
        /// <summary>
        /// The replacement text crosses as a BSTR with [In] direction only.
        /// </summary>
        [DispId(0x1780), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void replaceSelection([In, MarshalAs(UnmanagedType.BStr)] string newVal);
        /// <summary>
        /// Both this method and getLineFromChar take a single int by value and return an int, with
        /// DispIds 0x1781 and 0x1782 following on from the selection methods.
        /// </summary>
        [DispId(0x1781), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getLineIndex([In] int nIndex);
        [DispId(0x1782), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getLineFromChar([In] int nPosition);
    }

    [Guid("A9EFAB80-0A60-4C3F-BBD1-4558DD2A9769")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPEffectsCtrl
    {
        [DispId(0x157e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void next();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x157f)]
        void previous();
        [DispId(0x1580), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void settings();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1585)]
        void nextEffect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1586)]
        void previousEffect();
        [DispId(0x1587), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void nextPreset();
        [DispId(0x1588), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void previousPreset();
        /// <summary>
        /// SpecialName marks this as a property accessor. C# can declare only unnamed indexers, so
        /// the parameterized effectType read is exposed as a plain method that callers invoke
        /// directly as get_effectType(index).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1592), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_effectType([In] int index);
    }

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("2BD3716F-A914-49FB-8655-996D5F495498")]
    [ComImport]
    public interface IWMPEqualizerSettingsCtrl
    {
        [DispId(0x16b6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void reset();
        [DispId(0x16b8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void nextPreset();
        [DispId(0x16b9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void previousPreset();
        /// <summary>
        /// Same pattern as get_effectType. The presetTitle property takes an int argument, so it is
        /// declared as the accessor method get_presetTitle.
        /// </summary>
        [DispId(0x16c4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_presetTitle([In] int iIndex);
    }

    [Guid("A12DCF7D-14AB-4C1B-A8CD-63909F06025B")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface IWMPError
    {
        [DispId(0x353), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void clearErrorQueue();
        /// <summary>
        /// With no IndexerName, this indexer takes the default metadata name Item. Each read passes
        /// dwIndex by value and wraps the returned interface pointer as IWMPErrorItem.
        /// </summary>
        [DispId(0x355)]
        IWMPErrorItem this[[In] int dwIndex] { [DispId(0x355), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x356), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void webHelp();
    }

    /// <summary>
    /// Declares five read-only properties with DispIds 0x385 to 0x389. The value 902 is simply the
    /// decimal form of 0x386, so the sequence has no gap.
    /// </summary>
    [ComImport]
    [Guid("F75CCEC0-C67C-475C-931E-8719870BEE7D")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPErrorItem2 : IWMPErrorItem
    {
        [DispId(0x385)]
        int errorCode { [DispId(0x385), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(902)]
        string errorDescription { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(902)] get; }
        /// <summary>
        /// MarshalAs Struct means the native getter returns a VARIANT, and the runtime converts it
        /// to a managed object. Callers must therefore check the runtime type of the value before
        /// using it.
        /// </summary>
        [DispId(0x387)]
        object errorContext { [return: MarshalAs(UnmanagedType.Struct)] [DispId(0x387), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Like errorCode, remedy is returned as a plain int with no marshaling attribute, because
        /// a 32-bit integer needs no conversion across the boundary.
        /// </summary>
        [DispId(0x388)]
        int remedy { [DispId(0x388), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x389)]
        string customUrl { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x389)] get; }
    }
}
