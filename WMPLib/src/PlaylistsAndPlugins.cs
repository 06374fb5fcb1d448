/*
 * Declares managed bindings for Windows Media Player COM interfaces covering playlists, playlist
 * collections and arrays, the playlist control and its columns, the plugin UI host, media queries,
 * regional buttons with their events, and remote media services. No logic runs here: each
 * ComImport interface lets the runtime forward calls to the underlying COM object through runtime
 * callable wrappers. Dual interfaces are called through vtable slots taken in declaration order,
 * while the DispIds serve late-bound IDispatch callers. Strings cross as BSTRs, and failed
 * HRESULTs surface as COMException because no member uses PreserveSig.
 */
namespace WMPLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///Windows Media Player playlist
    ///</summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("D5F0F4F1-130C-11D3-B14E-00C04F79FAA6")]
    public interface IWMPPlaylist
    {
        /// <summary>
        /// The index is passed as a plain int, and the media item comes back as an interface
        /// wrapper rather than a raw pointer; the method sits first because its position fixes its
        /// vtable slot.
        /// </summary>
        [SpecialName]
        [DispId(0xd4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPMedia get_Item(int lIndex);
        /// <summary>
        /// Item attributes are looked up by name; both the name and the result are marshaled as
        /// BSTRs, so the COM side allocates the returned string and the marshaler frees it after
        /// copying.
        /// </summary>
        [DispId(0xcb)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
        [DispId(0xcc)]
        void setItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        /// <summary>
        /// The other playlist is passed as an interface pointer, and the bool result uses the COM
        /// interop default of VARIANT_BOOL.
        /// </summary>
        [SpecialName]
        [DispId(0xd5)]
        bool get_isIdentical([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pIWMPPlaylist);
        [DispId(0xcd)]
        void clear();
        [DispId(0xce)]
        void insertItem([In] int lIndex, [In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia);
        [DispId(0xcf)]
        void appendItem([In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia);
        [DispId(0xd0)]
        void removeItem([In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia);
        /// <summary>
        /// Two int positions are passed unchanged; any range check happens on the COM side and is
        /// reported as a COMException.
        /// </summary>
        [DispId(0xd1)]
        void moveItem(int lIndexOld, int lIndexNew);
    }

    /// <summary>
    ///Array of Windows Media Player playlists
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("679409C0-99F7-11D3-9FB7-00105AA620BB")]
    [ComImport]
    public interface IWMPPlaylistArray
    {
        /// <summary>
        /// The property and its getter carry the same DispId, so late-bound callers reach count
        /// through a property-get call on id 0x1f5.
        /// </summary>
        [DispId(0x1f5)]
        int count { [DispId(0x1f5)] get; }
        /// <summary>
        /// Item is declared as a method here, not an indexer, so callers write Item(i) and receive
        /// a playlist wrapper.
        /// </summary>
        [DispId(0x1f6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylist Item([In] int lIndex);
    }

    /// <summary>
    ///Windows Media Player playlists collection
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("10A13217-23A7-439B-B1C0-D847C79B7774")]
    public interface IWMPPlaylistCollection
    {
        /// <summary>
        /// The name crosses as a BSTR and the created playlist returns as an interface wrapper.
        /// </summary>
        [DispId(0x228)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylist newPlaylist([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
        [DispId(0x229)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylistArray getAll();
        [DispId(0x22a)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylistArray getByName([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
        [DispId(0x22c)]
        void remove([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pItem);
        /// <summary>
        /// The DispId is written in decimal: 560 equals 0x230, which lies between 0x22c above and
        /// 0x231 below, so the ids need not be contiguous.
        /// </summary>
        [DispId(560)]
        void setDeleted([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pItem, [In] bool varfIsDeleted);
        /// <summary>
        /// The returned bool is marshaled as VARIANT_BOOL, matching the bool argument setDeleted
        /// takes.
        /// </summary>
        [DispId(0x231)]
        bool isDeleted([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pItem);
        /// <summary>
        /// The playlist passed in and the playlist returned are separate interface arguments, so
        /// callers should use the returned wrapper.
        /// </summary>
        [DispId(0x232)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylist importPlaylist([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pItem);
    }

    /// <summary>
    ///Windows Media Player playlist control interface
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("5F9CFD92-8CAD-11D3-9A7E-00C04F8EFB70")]
    [ComImport]
    public interface IWMPPlaylistCtrl
    {
        /// <summary>
        /// Members of this control interface take no selection arguments, so they act on whatever
        /// state the COM control holds.
        /// </summary>
        [DispId(0x15f7)]
        void copy();
        [DispId(0x15f8)]
        void abortCopy();
        [DispId(0x15f9)]
        void deleteSelected();
        [DispId(0x15fa)]
        void deleteSelectedFromLibrary();
        [DispId(0x15fc)]
        void moveSelectedUp();
        [DispId(0x15fd)]
        void moveSelectedDown();
        [DispId(0x15fe)]
        void addSelectedToPlaylist([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pdispPlaylist);
        /// <summary>
        /// Takes a starting index and returns an int index, so a caller can call it repeatedly,
        /// each time passing in the result of the previous call.
        /// </summary>
        [DispId(0x15ff)]
        int getNextSelectedItem([In] int nStartIndex);
        [DispId(0x1600)]
        int getNextCheckedItem([In] int nStartIndex);
        [DispId(0x1601)]
        void setSelectedState([In] int nIndex, [In] bool vbSelected);
        [DispId(0x1602)]
        void setCheckedState([In] int nIndex, [In] bool vbChecked);
        [DispId(0x1603)]
        void sortColumn([In] int nIndex);
        [DispId(0x1604)]
        void setColumnResizeMode([In] int nIndex, [In, MarshalAs(UnmanagedType.BStr)] string newMode);
        [DispId(0x1605)]
        void setColumnWidth([In] int nIndex, [In] int nWidth);
        /// <summary>
        /// Takes an item index and returns the playlist interface for that row.
        /// </summary>
        [SpecialName]
        [DispId(0x160d)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPPlaylist get_itemPlaylist([In] int nIndex);
        /// <summary>
        /// The 2-suffixed members keep the signatures of their unsuffixed counterparts but use
        /// their own DispIds and later vtable slots, so appending members here is safe and
        /// inserting them above is not.
        /// </summary>
        [DispId(0x160e)]
        int getNextSelectedItem2([In] int nStartIndex);
        [DispId(0x160f)]
        int getNextCheckedItem2([In] int nStartIndex);
        [DispId(0x1610)]
        void setSelectedState2([In] int nIndex, [In] bool vbSelected);
        [DispId(0x1611)]
        void setCheckedState2([In] int nIndex, [In] bool vbChecked);
    }

    /// <summary>
    ///Playlist column of Windows Media Player
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    [Guid("63D9D30F-AE4C-4678-8CA8-5720F4FE4419")]
    public interface IWMPPlaylistCtrlColumn
    {
        /// <summary>
        /// Each read-write property uses one DispId for both get and set, and IDispatch tells them
        /// apart by property-get versus property-put flags.
        /// </summary>
        [DispId(0x1626)]
        string columnName { [DispId(0x1626)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x1626)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x1627)]
        string columnID { [DispId(0x1627)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x1627)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x1628)]
        string columnResizeMode { [DispId(0x1628)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x1628)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// The width is a plain int in both directions, with no BSTR conversion.
        /// </summary>
        [DispId(0x1629)]
        int columnWidth { [DispId(0x1629)] get; [DispId(0x1629)] [param: In] set; }
    }

    /// <summary>
    ///Plugin UI host of Windows Media Player
    ///</summary>
    [ComImport]
    [Guid("5D0AD945-289E-45C5-A9C6-F301F0152108")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPPluginUIHost
    {
        /// <summary>
        /// Color and id values cross as BSTRs in both directions, so an empty managed string and
        /// null may reach the COM side differently.
        /// </summary>
        [DispId(0x1839)]
        string backgroundColor { [DispId(0x1839)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x1839)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x183a)]
        string objectID { [DispId(0x183a)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x183a)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// UnmanagedType.Struct marshals the return as a VARIANT, so the managed object may be a
        /// boxed value, a string or a COM wrapper depending on the property.
        /// </summary>
        [DispId(0x183b)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getProperty([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
        /// <summary>
        /// The value is converted to a VARIANT according to its runtime type before the call.
        /// </summary>
        [DispId(0x183c)]
        void setProperty([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
    }

    /// <summary>
    ///Object for running queries for Windows Media Player media items
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("A00918F3-A6B0-4BFB-9189-FD834C7BC5A5")]
    [ComImport]
    public interface IWMPQuery
    {
        /// <summary>
        /// Attribute, operator and value are passed as three BSTRs without any checks on the
        /// managed side.
        /// </summary>
        [DispId(0x547)]
        void addCondition([In, MarshalAs(UnmanagedType.BStr)] string bstrAttribute, [In, MarshalAs(UnmanagedType.BStr)] string bstrOperator, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [DispId(0x548)]
        void beginNextGroup();
    }

    /// <summary>
    ///Adds custom buttons to the Windows Media Player user interface.
    ///</summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("58D507B2-2354-11D3-BD41-00C04F6EA5AE")]
    [ComImport]
    public interface IWMPRegionalButton
    {
        /// <summary>
        /// A single parameterless method occupies the first slot after the IDispatch methods.
        /// </summary>
        [DispId(0x14e0)]
        void Click();
    }

    /// <summary>
    ///Interface for controlling WindowsMedia Player's regional buttons.
    ///</summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [Guid("58D507B1-2354-11D3-BD41-00C04F6EA5AE")]
    public interface IWMPRegionalButtonCtrl
    {
        /// <summary>
        /// Buttons are returned as raw IDispatch objects, so callers must cast them or use late
        /// binding to reach button members.
        /// </summary>
        [DispId(0x14c0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object createButton();
        [DispId(0x14c1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object getButton([In] int nButton);
        /// <summary>
        /// Click here takes a button number, unlike the parameterless Click on a single button.
        /// </summary>
        [DispId(0x14c2)]
        void Click([In] int nButton);
    }

    /// <summary>
    ///Events for Windows Media Player regional buttons.
    ///</summary>
    [ComImport, Guid("50FC8D31-67AC-11D3-BD4C-00C04F6EA5AE"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWMPRegionalButtonEvents
    {
        /// <summary>
        /// InterfaceIsIDispatch makes this a dispatch-only interface, so calls arrive through
        /// IDispatch Invoke by DispId and declaration order does not matter here. Each of its
        /// twelve methods has a parameterless delegate of matching name declared below.
        /// </summary>
        [DispId(0x14f0)]
        void onblur();
        [DispId(0x14f1)]
        void onfocus();
        [DispId(0x14f2)]
        void onclick();
        [DispId(0x14f3)]
        void ondblclick();
        [DispId(0x14f4)]
        void onmousedown();
        [DispId(0x14f5)]
        void onmouseup();
        [DispId(0x14f6)]
        void onmousemove();
        [DispId(0x14f7)]
        void onmouseover();
        [DispId(0x14f8)]
        void onmouseout();
        [DispId(0x14f9)]
        void onkeypress();
        [DispId(0x14fa)]
        void onkeydown();
        [DispId(0x14fb)]
        void onkeyup();
    }

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onblurEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onblurEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onclickEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onclickEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_ondblclickEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_ondblclickEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onfocusEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onfocusEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onkeydownEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onkeydownEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onkeypressEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onkeypressEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onkeyupEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onkeyupEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onmousedownEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onmousedownEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onmousemoveEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onmousemoveEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onmouseoutEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onmouseoutEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onmouseoverEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onmouseoverEventHandler();

    /// <summary>
    ///Event delegate for IWMPRegionalButtonEvents_onmouseupEventHandler
    ///</summary>
    [ComVisible(false)]
    public delegate void IWMPRegionalButtonEvents_onmouseupEventHandler();

    /// <summary>
    ///Provides access to Windows Media Player remote media services
    ///</summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport, TypeLibType(TypeLibTypeFlags.FOleAutomation), Guid("CBB92747-741F-44FE-AB5B-F1A48F3B2A59")]
    public interface IWMPRemoteMediaServices
    {
        /// <summary>
        /// InterfaceIsIUnknown means no DispIds apply; methods map to vtable slots right after the
        /// IUnknown methods, in the order they are declared. Each result comes back through an out
        /// BSTR parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetServiceType([MarshalAs(UnmanagedType.BStr)] out string pbstrType);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetApplicationName([MarshalAs(UnmanagedType.BStr)] out string pbstrName);
        /// <summary>
        /// Yields two outputs in one call: a name as a BSTR and an object marshaled as IDispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetScriptableObject([MarshalAs(UnmanagedType.BStr)] out string pbstrName, [MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);
        /// <summary>
        /// Like the methods above, this returns void because the HRESULT is turned into a
        /// COMException on failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCustomUIMode([MarshalAs(UnmanagedType.BStr)] out string pbstrFile);
    }
}
