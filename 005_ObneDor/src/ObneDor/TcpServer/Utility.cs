/*
 * Static helpers for byte arrays and streams: in-place reversal, range and whole-array comparison,
 * exact-length stream reads, and appending timestamped lines to a log file. The comparison methods
 * report bad input, such as null arrays or out-of-range offsets, as false instead of throwing.
 */
using System;
using System.Text;
using System.IO;

namespace ObneDor.TcpServer
{
    public  class Utility
    {

        /// <summary>
        /// Reverses the caller's array in place and returns that same array, so the input itself is
        /// changed.
        /// </summary>
        public static byte[] ReverseBytes(byte[] bytes)
        {
            Array.Reverse(bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Checks that source starts with dest, and source may be longer; for example, source
        /// {1,2,3} and dest {1,2} give true.
        /// </summary>
        public static bool CompareBytes(byte[] source, byte[] dest)
        {
            return CompareBytes(source, 0, dest, 0, dest.Length);
        }

        public static bool CompareBytes(byte[] source, int iSourcePos, byte[] dest)
        {
            return CompareBytes(source, iSourcePos, dest, 0, dest.Length);
        }



        public static bool CompareBytes(byte[] source, int iSourcePos, byte[] dest, int iDestPos, int iLength)
        {
            try
            {
                // Range checks run first, so a range past either array's end yields false; a
                // zero-length range passes and returns true.
                if (source.Length < iSourcePos + iLength)
                {
                    return false;
                }
                if (dest.Length < iDestPos + iLength)
                {
                    return false;
                }
                for (int i = 0; i < iLength; i++)
                {
                    if (source[i + iSourcePos] != dest[i + iDestPos])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                // Null arrays or negative positions fault inside the try and are reported as a
                // mismatch.
                return false;
            }
        }

        /// <summary>
        /// Reads count bytes into buffer, however many segments TCP delivers them in, and returns
        /// count; a connection closed before then throws.
        /// </summary>
        public static int ReadBytes(Stream stream, byte[] buffer, int count)
        {
            for (int i = 0, cnt; i < count; i += cnt)
            {
                cnt = stream.Read(buffer, i, count - i);
                // Read returns 0 only at end of stream, so without this check the loop would spin
                // forever on a closed connection.
                if (cnt == 0) throw new IOException("Connection closed before all data was received.");
            }
            return count;
        }

        /// <summary>
        /// Unlike the two-argument CompareBytes, the lengths must match exactly.
        /// </summary>
        public static bool CompareByteArray(byte[] src, byte[] des)
        {
            try
            {
                if (src.Length != des.Length)
                {
                    return false;
                }
                int ilen = src.Length;
                for (int i = 0; i < ilen; i++)
                {
                    if (src[i] != des[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        public static void Write2Log(string strMessage)
        {
            // Opens and closes log.txt, relative to the current working directory, on every call,
            // appending in the system default encoding.
            using (StreamWriter sw = new StreamWriter("log.txt", true, Encoding.Default))
            {
                sw.WriteLine(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss :") + strMessage);
            }
        }
    }
}
