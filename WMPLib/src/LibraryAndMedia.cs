/*
 * Declares managed views of COM interfaces for a media library, its sharing and lookup services, a
 * list box control and media items, so .NET code can call COM objects through typed references.
 * Every member is InternalCall with runtime code type and has no managed body, so the runtime
 * supplies each implementation and routes the call to the COM object. The library interfaces are
 * IUnknown-only, while the list box and media interfaces are dual, so for those the DispIds also
 * serve late-bound callers. Strings cross as BSTRs, and since no member uses PreserveSig, a
 * failing HRESULT becomes a managed exception and the trailing retval becomes the C# return value.
 * IWMPLibrary2, IWMPMedia2 and IWMPMedia3 each redeclare their base's members, which keeps their
 * slot layout in step with the COM interface.
 */
namespace WMPLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Vtable-only view: with InterfaceIsIUnknown the CLR calls members by slot position, so the
    /// DispIds below play no part in these calls. The four members shared with IWMPLibrary are
    /// declared again ahead of getItemInfo, because a ComImport interface's slot layout comes only
    /// from the members written in it; removing or reordering them would shift getItemInfo into the
    /// wrong slot.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FOleAutomation), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("DD578A4E-79B1-426C-BF8F-3ADD9072500B")]
    public interface IWMPLibrary2 : IWMPLibrary
    {
        /// <summary>
        /// Returned as a BSTR, which the marshaller converts to a managed string and then frees.
        /// </summary>
        [DispId(0x60010000)]
        string name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x60010001)]
        WMPLibraryType type { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The collection arrives as a COM interface pointer that the runtime wraps as an
        /// IWMPMediaCollection.
        /// </summary>
        [DispId(0x60010002)]
        IWMPMediaCollection mediaCollection { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The other library is passed as an interface pointer, so the comparison runs on the COM
        /// side; the bool result defaults to a VARIANT_BOOL under COM interop.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool isIdentical([In, MarshalAs(UnmanagedType.Interface)] IWMPLibrary pIWMPLibrary);
        /// <summary>
        /// Both the attribute name going out and the value coming back are BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
    }

    /// <summary>
    /// Lookup of libraries by kind, again through the vtable only.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("39C2F8D5-1CF2-4D5E-AE09-D73492CF9EAA"), TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    public interface IWMPLibraryServices
    {
        /// <summary>
        /// Takes the same WMPLibraryType argument that getLibraryByType takes alongside its index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getCountByType([In] WMPLibraryType wmplt);
        /// <summary>
        /// lIndex is not range-checked on the managed side; it reaches the COM object as is, and if
        /// the object fails the call, the HRESULT is thrown as an exception instead of yielding a
        /// null result.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IWMPLibrary getLibraryByType([In] WMPLibraryType wmplt, [In] int lIndex);
    }

    /// <summary>
    /// Three parameterless calls: two return COM booleans and the last returns nothing in managed
    /// code.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FOleAutomation), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("82CBA86B-9F04-474B-A365-D6DD1466E541"), ComImport]
    public interface IWMPLibrarySharingServices
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool isLibraryShared();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool isLibrarySharingEnabled();
        /// <summary>
        /// Void in managed code, but the call still returns an HRESULT underneath, and a failure is
        /// thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void showLibrarySharing();
    }

    /// <summary>
    /// No InterfaceType attribute, so the interface defaults to dual: typed calls use vtable slots
    /// in declaration order, while late-bound callers use the DispIds. Both must stay as declared.
    /// The DispIds jump from 0x17e6 to 0x17ea, and 0x17e7 is used by IWMPListBoxItem.value.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("FC1880CE-83B9-43A7-A066-C44CE8C82583")]
    public interface IWMPListBoxCtrl
    {
        /// <summary>
        /// Positions are plain int values passed straight through; any bound check happens on the
        /// COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17df)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItem([In] int nPos);
        /// <summary>
        /// insertItem takes a position and appendItem does not; both send the text as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17e0)]
        void insertItem([In] int nPos, [In, MarshalAs(UnmanagedType.BStr)] string newVal);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17e1)]
        void appendItem([In, MarshalAs(UnmanagedType.BStr)] string newVal);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17e2)]
        void replaceItem([In] int nPos, [In, MarshalAs(UnmanagedType.BStr)] string newVal);
        [DispId(0x17e3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void deleteItem([In] int nPos);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17e4)]
        void deleteAll();
        /// <summary>
        /// The search begins at nStartIndex; the result is whatever int the COM side returns, and
        /// this declaration defines no special not-found value.
        /// </summary>
        [DispId(0x17e5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int findItem([In] int nStartIndex, [In, MarshalAs(UnmanagedType.BStr)] string newVal);
        [DispId(0x17e6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getNextSelectedItem([In] int nStartIndex);
        /// <summary>
        /// vbSelected is a managed bool marshalled as a COM boolean.
        /// </summary>
        [DispId(0x17ea), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void setSelectedState([In] int nPos, [In] bool vbSelected);
        /// <summary>
        /// show and dismiss take no arguments and return nothing in managed code, though a failing
        /// HRESULT is still thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17eb)]
        void show();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17ec)]
        void dismiss();
    }

    /// <summary>
    /// Dual interface with a single write-only member.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport, Guid("D255DFB8-C22A-42CF-B8B7-F15D7BCF65D6")]
    public interface IWMPListBoxItem
    {
        /// <summary>
        /// Only a setter is declared, so reading value does not compile. The DispId sits on both
        /// the property and its accessor, so late-bound puts use the same identifier.
        /// </summary>
        [DispId(0x17e7)]
        string value { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17e7)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Dual media item interface: member order fixes the vtable slots and the DispIds fix
    /// late-bound access. IWMPMedia2 and IWMPMedia3 repeat every member here with the same DispId.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("94D55E95-3FAC-11D3-B155-00C04F79FAA6")]
    public interface IWMPMedia
    {
        /// <summary>
        /// Read-write; both accessors carry the property's DispId, so a late-bound get and put
        /// address the same member.
        /// </summary>
        [DispId(0x2fc)]
        string name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fc)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fc)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// MarkerNum goes through unchecked; a number the COM side rejects comes back as an
        /// exception.
        /// </summary>
        [DispId(0x2f3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        double getMarkerTime([In] int MarkerNum);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getMarkerName([In] int MarkerNum);
        /// <summary>
        /// Read-only count; getAttributeName takes an int index, and any bound check on that index
        /// is done by the COM object.
        /// </summary>
        [DispId(0x2f7)]
        int attributeCount { [DispId(0x2f7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAttributeName([In] int lIndex);
        /// <summary>
        /// getItemInfo reads and setItemInfo writes an attribute named by a BSTR; isReadOnlyItem
        /// takes the same kind of name.
        /// </summary>
        [DispId(0x2f9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fa)]
        void setItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName, [In, MarshalAs(UnmanagedType.BStr)] string bstrVal);
        /// <summary>
        /// Same lookup as getItemInfo, but keyed by an int atom instead of a name.
        /// </summary>
        [DispId(0x2fd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfoByAtom([In] int lAtom);
        /// <summary>
        /// The playlist is passed as an interface pointer, and membership is decided by the COM
        /// object.
        /// </summary>
        [DispId(0x2fe), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool isMemberOf([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pPlaylist);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2ff)]
        bool isReadOnlyItem([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
    }

    /// <summary>
    /// Redeclares every IWMPMedia member with the same DispIds, interleaved with new ones, because
    /// COM interop builds a ComImport interface's vtable only from the members written in it.
    /// Inherited declarations do not count, so changing the order here shifts every later slot.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("AB7C88BB-143E-4EA4-ACC3-E4350B2106C3")]
    public interface IWMPMedia2 : IWMPMedia
    {
        /// <summary>
        /// A C# indexer exposed under the name isIdentical: mediaA[mediaB] passes mediaB as an
        /// interface pointer and returns a bool. The indexer and its getter share DispId 0x2fb.
        /// </summary>
        [DispId(0x2fb), IndexerName("isIdentical")]
        bool this[[In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fb)] get; }
        /// <summary>
        /// Read-only BSTR; no setter is declared.
        /// </summary>
        [DispId(0x2ef)]
        string sourceURL { [DispId(0x2ef), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x2fc)]
        string name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fc)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fc)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Width and height are separate read-only ints.
        /// </summary>
        [DispId(0x2f0)]
        int imageSourceWidth { [DispId(0x2f0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x2f1)]
        int imageSourceHeight { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f1)] get; }
        /// <summary>
        /// getMarkerTime and getMarkerName, declared next, take a marker number as their argument.
        /// </summary>
        [DispId(0x2f2)]
        int markerCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f2)] get; }
        [DispId(0x2f3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        double getMarkerTime([In] int MarkerNum);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getMarkerName([In] int MarkerNum);
        /// <summary>
        /// duration comes back as a double; durationString comes back as a BSTR.
        /// </summary>
        [DispId(0x2f5)]
        double duration { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f5)] get; }
        [DispId(0x2f6)]
        string durationString { [DispId(0x2f6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x2f7)]
        int attributeCount { [DispId(0x2f7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAttributeName([In] int lIndex);
        [DispId(0x2f9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fa)]
        void setItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName, [In, MarshalAs(UnmanagedType.BStr)] string bstrVal);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fd)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfoByAtom([In] int lAtom);
        [DispId(0x2fe), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool isMemberOf([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pPlaylist);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2ff)]
        bool isReadOnlyItem([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
        /// <summary>
        /// Read-only property returning an IWMPErrorItem interface pointer wrapped by the runtime.
        /// </summary>
        [DispId(0x300)]
        IWMPErrorItem Error { [DispId(0x300), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Repeats all of IWMPMedia2 in the same order with the same DispIds, then appends two members.
    /// Existing slot positions therefore stay unchanged, and the new members take the next slots.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("F118EFC7-F03A-4FB4-99C9-1C02A5C1065B")]
    public interface IWMPMedia3 : IWMPMedia2
    {
        /// <summary>
        /// The same isIdentical indexer as in IWMPMedia2, restated so it keeps its position at the
        /// head of this interface's members.
        /// </summary>
        [IndexerName("isIdentical"), DispId(0x2fb)]
        bool this[[In, MarshalAs(UnmanagedType.Interface)] IWMPMedia pIWMPMedia] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fb)] get; }
        [DispId(0x2ef)]
        string sourceURL { [DispId(0x2ef), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x2fc)]
        string name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fc)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x2fc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x2f0)]
        int imageSourceWidth { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f0)] get; }
        [DispId(0x2f1)]
        int imageSourceHeight { [DispId(0x2f1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x2f2)]
        int markerCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f2)] get; }
        [DispId(0x2f3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        double getMarkerTime([In] int MarkerNum);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getMarkerName([In] int MarkerNum);
        [DispId(0x2f5)]
        double duration { [DispId(0x2f5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(0x2f6)]
        string durationString { [DispId(0x2f6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x2f7)]
        int attributeCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f7)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAttributeName([In] int lIndex);
        [DispId(0x2f9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fa)]
        void setItemInfo([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName, [In, MarshalAs(UnmanagedType.BStr)] string bstrVal);
        [DispId(0x2fd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getItemInfoByAtom([In] int lAtom);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2fe)]
        bool isMemberOf([In, MarshalAs(UnmanagedType.Interface)] IWMPPlaylist pPlaylist);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2ff)]
        bool isReadOnlyItem([In, MarshalAs(UnmanagedType.BStr)] string bstrItemName);
        [DispId(0x300)]
        IWMPErrorItem Error { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x300)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Type and language are passed as BSTRs; getItemInfoByType takes the same two strings plus
        /// an int index.
        /// </summary>
        [DispId(0x301), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int getAttributeCountByType([In, MarshalAs(UnmanagedType.BStr)] string bstrType, [In, MarshalAs(UnmanagedType.BStr)] string bstrLanguage);
        /// <summary>
        /// The value comes back as a VARIANT (UnmanagedType.Struct on an object), and the runtime
        /// converts it to the managed type that matches its variant type. For example, a BSTR
        /// variant arrives as a string and an I4 variant as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x302)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getItemInfoByType([In, MarshalAs(UnmanagedType.BStr)] string bstrType, [In, MarshalAs(UnmanagedType.BStr)] string bstrLanguage, [In] int lIndex);
    }
}
