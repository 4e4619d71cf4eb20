/*
 * Holds the fixed four-byte patterns that KYClient checks against and mirrors in its requests. The
 * request headers KYClient builds inline start with CommHeader in reverse byte order. The next
 * four bytes are a Comm pattern reversed, or a DB pattern exactly as stored here. These are shared
 * public array instances, so writing into one changes it for every reader.
 */
namespace ObneDor.TcpServer.Common
{
    public class KYCommand
    {
        public KYCommand()
        {
        }
        //const
        public static byte[] CommHeader = new byte[] { 0xFF, 0xAA, 0x55, 0x00 };
        /// <summary>
        /// KYClient accepts a reply flag only when it equals this; any other four bytes,
        /// CommReplyError included, take its failure branch.
        /// </summary>
        public static byte[] CommReplyOK = new byte[] { 0xAA, 0xAA, 0xAA, 0xAA };
        public static byte[] CommReplyError = new byte[] { 0x55, 0x55, 0x55, 0x55 };

        //Comm
        public static byte[] Comm0 = new byte[] { 0xF0, 0, 0, 0 };
        public static byte[] Comm1 = new byte[] { 0xF0, 0, 0, 1 };
        public static byte[] Comm2 = new byte[] { 0xF0, 0, 0, 2 };
        public static byte[] Comm3 = new byte[] { 0xF0, 0, 0, 3 };
        public static byte[] Comm4 = new byte[] { 0xF0, 0, 0, 4 };
        public static byte[] Comm5 = new byte[] { 0xF0, 0, 0, 5 };
        public static byte[] Comm6 = new byte[] { 0xF0, 0, 0, 6 };
        public static byte[] Comm7 = new byte[] { 0xF0, 0, 0, 7 };

        //Return
        public static byte[] Return0 = new byte[4];
        public static byte[] Return1 = new byte[] { 0, 0, 0, 1 };

        //Debug Command
        public static byte[] DB01 = new byte[] { 1, 0, 0, 219 };
        public static byte[] DB02 = new byte[] { 2, 0, 0, 219 };
        public static byte[] DB03 = new byte[] { 3, 0, 0, 219 };
        public static byte[] DB04 = new byte[] { 4, 0, 0, 219 };
        public static byte[] DB05 = new byte[] { 5, 0, 0, 219 };
        public static byte[] DB06 = new byte[] { 6, 0, 0, 219 };
        public static byte[] DB07 = new byte[] { 7, 0, 0, 219 };
        public static byte[] DB08 = new byte[] { 8, 0, 0, 219 };
        public static byte[] DB09 = new byte[] { 9, 0, 0, 219 };
        public static byte[] DB0A = new byte[] { 10, 0, 0, 219 };

        public static byte[] DB1A = new byte[] { 26, 0, 0, 219 };
        public static byte[] DB2A = new byte[] { 42, 0, 0, 219 };
    }
}
