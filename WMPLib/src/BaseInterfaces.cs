/*
 * Declares member-less COM interfaces, each bound only by its GUID, and the WMPLibraryType enum
 * that library lookups by type take.
 */
using System;
using System.Runtime.InteropServices;


namespace WMPLib
{
    /// <summary>
    /// Base interfaces that the derived interop interfaces name. Nothing calls their members
    /// directly, so they are declared plainly here.
    /// </summary>
    [ComImport]
    [Guid("74C09E02-F828-11D2-A74B-00A0C905F36E")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPControls
    {
    }

    /// <summary>
    /// The Error property and the IWMPError indexer return this as a bare handle; cast to
    /// IWMPErrorItem2 to read errorCode or errorDescription.
    /// </summary>
    [ComImport]
    [Guid("3614C646-3B3B-4DE7-A81E-930E3F2127B3")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPErrorItem
    {
    }

    [ComImport]
    [Guid("3DF47861-7DF1-4C1F-A81B-4C26F0F7A7C6")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPLibrary
    {
    }

    [ComImport]
    [Guid("8363BC22-B4B4-4B19-989D-1CD765749DD1")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IWMPMediaCollection
    {
    }

    /// <summary>
    /// Values are implicit and positional, from wmpltUnknown = 0 to wmpltPortableDevice = 5, so
    /// inserting or reordering a member changes the integer sent to native code.
    /// </summary>
    public enum WMPLibraryType
    {
        wmpltUnknown,
        wmpltAll,
        wmpltLocal,
        wmpltRemote,
        wmpltDisc,
        wmpltPortableDevice
    }
}
