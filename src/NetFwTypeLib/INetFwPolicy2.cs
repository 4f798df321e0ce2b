using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Gives access to the advanced rule collection.
    /// </summary>
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// The Rules collection is the only member declared here.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(7)]
            get;
        }
    }
}
