/*
 * Managed copy of the native WIN32_FIND_DATA structure, for interop with wininet file search;
 * sequential ANSI layout keeps the field order and sizes equal to the native ones.
 */
using System.Runtime.InteropServices;

namespace DataTypeSDK
{
    /// <summary>
    /// wininet 查找文件返回的 WIN32_FIND_DATA
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class FileData
    {
        public int fileAttributes;
        public int creationTime_lowDateTime;
        public int creationTime_highDateTime;
        public int lastAccessTime_lowDateTime;
        public int lastAccessTime_highDateTime;
        public int lastWriteTime_lowDateTime;
        public int lastWriteTime_highDateTime;
        public int nFileSizeHigh;
        public int nFileSizeLow;
        public int dwReserved0;
        public int dwReserved1;
        /// <summary>
        /// A fixed 260-character buffer, the native MAX_PATH.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string fileName;
        /// <summary>
        /// A 14-character buffer for the short 8.3 name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string alternateFileName;
    }
}
