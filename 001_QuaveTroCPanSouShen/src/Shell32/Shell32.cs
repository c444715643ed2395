/*
 * Declares the Windows shell automation interfaces used to open a shell namespace, list its items
 * and read each item's name, path, folder flag and size through late-bound dispatch. A Shell
 * object's NameSpace returns a Folder, and the Folder's Items returns a FolderItems collection.
 * Enumerating that collection yields items that can be cast to FolderItem2 for the extra
 * properties. Each declared member is pinned to its dispatch ID.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Shell32
{
    /// <summary>Shell.Application (IShellDispatch); NameSpace(10) is the Recycle Bin.</summary>
    [ComImport]
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shell
    {
        /// <summary>
        /// vDir is typed as object so that it can carry either a special-folder number or a path
        /// string across the dispatch call.
        /// </summary>
        [DispId(0x60020002)]
        Folder NameSpace(object vDir);
    }

    /// <summary>
    /// Local declarations of the shell automation interfaces. The GUIDs and DispIds must match the
    /// shell's, or the calls will fail; they are dispatch-only, so each call goes by its DispId.
    /// </summary>
    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [DefaultMember("Title")]
   public interface Folder
    {
        [DispId(0)]
        string Title { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// The result comes back as a COM interface pointer, marshaled as FolderItems.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020004)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }

    [DefaultMember("Name")]
    [TypeIdentifier]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface FolderItem
    {
        [DispId(0)]
        string Name { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }
    [DefaultMember("Name")]
    [Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    [TypeIdentifier]
    public interface FolderItem2: FolderItem
    {
        /// <summary>
        /// Name is redeclared with new so that FolderItem2 carries its own entry at dispatch ID 0.
        /// It hides the inherited member rather than replacing it.
        /// </summary>
        [DispId(0)]
        new string Name { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Path shares its dispatch ID with Folder.Items without any conflict, because dispatch IDs
        /// are scoped to each interface.
        /// </summary>
        [DispId(0x60020004)]
        string Path { [DispId(0x60020004)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x60020006)]
        object GetFolder { [DispId(0x60020006)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(0x60020008)]
        bool IsFolder { [DispId(0x60020008)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Size comes back as a 32-bit int.
        /// </summary>
        [DispId(0x6002000D)]
        int Size { [DispId(0x6002000D)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

    }

    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    [TypeIdentifier]
public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator slot. The custom marshaler wraps the returned
        /// IEnumVARIANT as a .NET IEnumerator so that foreach works over the collection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
    }
}
