/*
 * Declares the COM interfaces used to enumerate DirectShow devices. One creates a moniker
 * enumerator for a device category, and the other reads or writes a device's named properties.
 */
using System.Runtime.InteropServices;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;

// COM interop for DirectShow device enumeration.

[ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface ICreateDevEnum
{
    /// <summary>
    /// With PreserveSig, failures come back as the returned HRESULT instead of an exception, so
    /// callers must check it before using ppEnumMoniker.
    /// </summary>
    [PreserveSig]
    int CreateClassEnumerator([In] ref Guid pType, out System.Runtime.InteropServices.ComTypes.IEnumMoniker ppEnumMoniker, [In] int dwFlags);
}

[ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IPropertyBag
{
    /// <summary>
    /// The value comes back as a VARIANT, which UnmanagedType.Struct marshals into an object. The
    /// HRESULT is returned rather than thrown.
    /// </summary>
    [PreserveSig]
    int Read([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVar, nint pErrorLog);
    [PreserveSig]
    int Write([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
}
