using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Embedded COM interface; the GUID and DispIds must match the type library, or calls go to the
    /// wrong member.
    /// </summary>
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwAuthorizedApplication
    {
        /// <summary>
        /// Display name of the rule that allows the application, passed as a BSTR.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            set;
        }

        /// <summary>
        /// Full path of the executable the firewall allows.
        /// </summary>
        [DispId(2)]
        string ProcessImageFileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            set;
        }
    }
}
