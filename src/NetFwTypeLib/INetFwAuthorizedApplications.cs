using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Collection of allowed programs in one firewall profile.
    /// </summary>
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);

        /// <summary>
        /// Removes by image file path, not by name.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] [MarshalAs(UnmanagedType.BStr)] string imageFileName);
    }
}
