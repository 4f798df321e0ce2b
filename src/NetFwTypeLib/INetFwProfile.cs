using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Profile-level view with the list of allowed applications.
    /// </summary>
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwProfile
    {
        [DispId(10)]
        INetFwAuthorizedApplications AuthorizedApplications
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(10)]
            get;
        }
    }
}
