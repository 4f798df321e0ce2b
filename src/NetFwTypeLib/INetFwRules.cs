using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Rule collection; names need not be unique.
    /// </summary>
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        /// <summary>
        /// Removes by rule name, not by rule object.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] [MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
