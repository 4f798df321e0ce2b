/*
 * Loads a VISA library by name with LoadLibrary and GetProcAddress on Windows, or with dlopen and
 * dlsym elsewhere, and keeps each needed export in a private delegate field. All state is static,
 * so the process has one loaded library at a time. OpenLibrary has to succeed before any vi*
 * wrapper is called, because each wrapper calls its field directly and the fields start out null.
 * viGetAttribute is bound three times, and the three overloads choose a binding by the type of
 * their last argument.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Sellelor.Discovery
{
    /// <summary>
    /// Calls the VISA library that is named at run time: OpenLibrary loads it and binds the VISA
    /// functions DeviceFinder uses; each vi* method calls the bound function and returns its
    /// status.
    /// </summary>
    public static class AbsIO
    {
        /// <summary>
        /// VISA's library when none is given.
        /// </summary>
        public const string DefaultLibrary = "visa32.dll";

        // from VISA library, visa.h header file
        private const int VI_SUCCESS = 0;
        /// <summary>
        /// OpenLibrary returns this both when the library will not load and when an export is
        /// missing, and CloseLibrary returns it when freeing fails, so the status alone cannot tell
        /// these cases apart.
        /// </summary>
        private const int VI_ERROR_LIBRARY_NFOUND = -1073807202;

        /// <summary>
        /// The dlopen flag that resolves every symbol when the library loads, so an unresolved
        /// dependency makes dlopen fail at once rather than on a later call.
        /// </summary>
        private const int RTLD_NOW = 2;

        /// <summary>
        /// Read once when the type initialises; any platform other than Win32NT, Unix and macOS
        /// included, takes the dlopen path.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The handle from LoadLibrary or dlopen; it is IntPtr.Zero after CloseLibrary and after a
        /// load that failed.
        /// </summary>
        private static IntPtr library;
        /// <summary>
        /// Stays null until OpenLibrary binds it, so a wrapper called before then throws
        /// NullReferenceException; an export that could not be found also leaves its field null.
        /// </summary>
        private static OpenDefaultRMFunction openDefaultRM;
        private static FindRsrcFunction findRsrc;
        private static FindNextFunction findNext;
        private static OpenFunction open;
        private static CloseFunction close;
        private static ParseRsrcFunction parseRsrc;
        private static ParseRsrcExFunction parseRsrcEx;
        private static GetAttributeStringFunction getAttributeString;
        private static GetAttributeIntFunction getAttributeInt;
        private static GetAttributeShortFunction getAttributeShort;

        /// <summary>
        /// Winapi is stdcall on Windows x86 and the platform default elsewhere, and it has to match
        /// how the library declares its exports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int OpenDefaultRMFunction(out int sesn);

        /// <summary>
        /// The marshaller passes desc as a native buffer of the StringBuilder's capacity, so the
        /// caller must size it for the longest resource string VISA can write.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int FindRsrcFunction(int sesn, string expr, out int findList, out int retCnt, StringBuilder desc);

        /// <summary>
        /// Each call writes the next match into desc, so after viFindRsrc a caller has retCnt - 1
        /// matches left to read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int FindNextFunction(int findList, StringBuilder desc);

        /// <summary>
        /// vi receives a session handle, which the caller closes with viClose.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int OpenFunction(int sesn, string rsrcName, int accessMode, int openTimeout, out int vi);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int CloseFunction(int vi);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int ParseRsrcFunction(int sesn, string rsrcName, ref short intfType, ref short intfNum);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int ParseRsrcExFunction(int sesn, string rsrcName, ref short intfType, ref short intfNum,
            StringBuilder rsrcClass, StringBuilder expandedUnaliasedName, StringBuilder aliasIfExists);

        // viGetAttribute writes into whatever the caller hands it, so it is bound once for each
        // form of value that DeviceFinder reads.
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int GetAttributeStringFunction(int vi, int attribute, StringBuilder attrState);

        // Passed by ref from a zeroed value, so a 16-bit attribute leaves the upper bytes zero.
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int GetAttributeIntFunction(int vi, int attribute, ref int attrState);

        /// <summary>
        /// The native side gets a pointer to a 2-byte slot, so this form suits only 16-bit
        /// attributes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int GetAttributeShortFunction(int vi, int attribute, out short attrState);

        /// <summary>
        /// Returns VI_SUCCESS, or a negative status when the library or one of its functions
        /// cannot be found; in that case nothing stays loaded.
        /// </summary>
        public static int OpenLibrary(string libraryName)
        {
            // The name goes to the OS loader unchanged, so a bare name such as visa64.dll is
            // searched along the platform's library path, LD_LIBRARY_PATH for dlopen.
            library = IsWindows ? SafeNativeMethods.LoadLibrary(libraryName) : SafeNativeMethods.dlopen(libraryName, RTLD_NOW);
            if (library == IntPtr.Zero)
            {
                // This returns before any binding, so the delegate fields keep what an earlier
                // OpenLibrary set.
                return VI_ERROR_LIBRARY_NFOUND;
            }

            var status = VI_SUCCESS;

            // Bind captures status, so one missing export marks the whole call as failed while the
            // remaining exports are still looked up.
            T Bind<T>(string name)
            {
                var function = IsWindows ? SafeNativeMethods.GetProcAddress(library, name) : SafeNativeMethods.dlsym(library, name);
                if (function == IntPtr.Zero)
                {
                    status = VI_ERROR_LIBRARY_NFOUND;
                    // For a delegate type, default(T) is null.
                    return default(T);
                }
                // Wraps the raw address in a delegate of type T; a signature that does not match
                // the native export corrupts the call.
                return Marshal.GetDelegateForFunctionPointer<T>(function);
            }

            openDefaultRM = Bind<OpenDefaultRMFunction>("viOpenDefaultRM");
            findRsrc = Bind<FindRsrcFunction>("viFindRsrc");
            findNext = Bind<FindNextFunction>("viFindNext");
            open = Bind<OpenFunction>("viOpen");
            close = Bind<CloseFunction>("viClose");
            parseRsrc = Bind<ParseRsrcFunction>("viParseRsrc");
            parseRsrcEx = Bind<ParseRsrcExFunction>("viParseRsrcEx");
            // The same export is bound under three delegate types, each marshalling the attribute
            // value in a different way.
            getAttributeString = Bind<GetAttributeStringFunction>("viGetAttribute");
            getAttributeInt = Bind<GetAttributeIntFunction>("viGetAttribute");
            getAttributeShort = Bind<GetAttributeShortFunction>("viGetAttribute");

            if (status != VI_SUCCESS)
            {
                CloseLibrary();
            }
            return status;
        }

        public static int CloseLibrary()
        {
            // FreeLibrary returns true on success, while dlclose returns 0 on success, which is
            // why only the dlclose result is compared with 0.
            var freed = IsWindows ? SafeNativeMethods.FreeLibrary(library) : SafeNativeMethods.dlclose(library) == 0;
            // The handle is cleared whether or not freeing worked, so a later CloseLibrary passes
            // IntPtr.Zero instead of the old handle.
            library = IntPtr.Zero;
            return freed ? VI_SUCCESS : VI_ERROR_LIBRARY_NFOUND;
        }

        /// <summary>
        /// The wrappers only forward the call: each returns the VISA status and checks nothing
        /// first.
        /// </summary>
        public static int viOpenDefaultRM(out int sesn) => openDefaultRM(out sesn);

        public static int viFindRsrc(int sesn, string expr, out int findList, out int retCnt, StringBuilder desc) =>
            findRsrc(sesn, expr, out findList, out retCnt, desc);

        public static int viFindNext(int findList, StringBuilder desc) => findNext(findList, desc);

        public static int viOpen(int sesn, string rsrcName, int accessMode, int openTimeout, out int vi) =>
            open(sesn, rsrcName, accessMode, openTimeout, out vi);

        public static int viClose(int vi) => close(vi);

        public static int viParseRsrc(int sesn, string rsrcName, ref short intfType, ref short intfNum) =>
            parseRsrc(sesn, rsrcName, ref intfType, ref intfNum);

        public static int viParseRsrcEx(int sesn, string rsrcName, ref short intfType, ref short intfNum,
            StringBuilder rsrcClass, StringBuilder expandedUnaliasedName, StringBuilder aliasIfExists) =>
            parseRsrcEx(sesn, rsrcName, ref intfType, ref intfNum, rsrcClass, expandedUnaliasedName, aliasIfExists);

        public static int viGetAttribute(int vi, int attribute, StringBuilder attrState) =>
            getAttributeString(vi, attribute, attrState);

        public static int viGetAttribute(int vi, int attribute, out int attrState)
        {
            // An out parameter has to be assigned before it can be passed on by ref, and the zero
            // also clears the bytes VISA leaves unwritten; for example, a 16-bit value 0x1234
            // reads back as 0x00001234 on a little-endian machine.
            attrState = 0;
            return getAttributeInt(vi, attribute, ref attrState);
        }

        /// <summary>
        /// Unlike the int overload, nothing is zeroed beforehand; the result is whatever VISA
        /// writes into the two bytes.
        /// </summary>
        public static int viGetAttribute(int vi, int attribute, out short attrState) =>
            getAttributeShort(vi, attribute, out attrState);
    }
}
