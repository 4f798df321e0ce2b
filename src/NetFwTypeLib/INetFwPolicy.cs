using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Gives the firewall profile for the chosen profile type.
    /// </summary>
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwPolicy
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwProfile GetProfileByType([In] NET_FW_PROFILE_TYPE_ profileType);
    }
}
