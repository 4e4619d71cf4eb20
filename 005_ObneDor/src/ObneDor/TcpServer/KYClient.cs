/*
 * Talks to a remote device over TCP, opening one short-lived connection per call. Each public
 * method parses the address, connects and applies the 20-second timeouts. It then writes a 16-byte
 * request, reads a four-byte flag and compares it with KYCommand.CommReplyOK before exchanging any
 * method-specific payload; finally closes stream and client. Only the timeout fields are shared
 * between calls. The debug methods pair up: an Ask method returns a length that the matching Get
 * method sends back, and the Get method then reads exactly that many bytes.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using ObneDor.TcpServer.Common;
using System.IO;
using System.Windows.Forms;

namespace ObneDor.TcpServer
{
    /// <summary>
    /// Summary description for KYClient.
    /// </summary>
    public class KYClient
    {
        /// <summary>
        /// Milliseconds, applied only after Connect returns, so they bound sends and reads but not
        /// the connect attempt. A read that waits longer throws an IOException, which each method's
        /// catch turns into a failure result.
        /// </summary>
        static int ReceiveTimeOut = 20000;
        static int ReadTimeout = 20000;
        static int SendTimeOut = 20000;

        /// <summary>
        /// Asks for a 64-byte description block. After the OK flag, bytes 4-7 of the block become
        /// an Int32 length and bytes 8-63 a 56-character ASCII name. A negative length is clamped
        /// to 0 and reported as failure, while zero is accepted. On an exception strFileName holds
        /// the exception message instead of a name.
        /// </summary>
        public static bool SendComm0(string strIP, int iPort, out int iFileLength, out string strFileName)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;

            // Outs get defaults before the try, so an exception from Parse or Connect still leaves
            // them defined.
            iFileLength = 0;
            strFileName = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    // Bytes 12-15 hold 64 in little-endian order, matching the 64 bytes read after
                    // the flag.
                    byte[] command = {0,85,170,255,0,0,0,240,0,0,0,0,64,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    // A flag other than the OK pattern returns false with strFileName still empty.
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] command = new byte[64]; ;
                        Utility.ReadBytes(stream, command, 64);
                        // Offset 4, so bytes 0-3 of the block are not read. BitConverter uses host
                        // byte order; on a little-endian machine the bytes 00 10 00 00 give 4096.
                        iFileLength = BitConverter.ToInt32(command, 4);
                        if (iFileLength < 0)
                        {
                            iFileLength = 0;
                            returnValue = false;
                        }
                        else
                        {
                            // When the block compares equal to Return0 the name stays empty.
                            // Otherwise every NUL is removed, so a name of five characters padded
                            // by 51 zero bytes comes back as just those five characters.
                            strFileName = Utility.CompareBytes(command, KYCommand.Return0) ? "" :
                                System.Text.Encoding.ASCII.GetString(command, 8, 56).Replace("\0", "").Trim();
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                // The name output doubles as the error text, so callers must check the result
                // before treating strFileName as a file name.
                strFileName = ex.Message;
            }
            finally
            {
                // stream stays null when Parse, Connect or GetStream throws, hence the null
                // checks; closing both here ends the connection on every path.
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Downloads iLength bytes. The length is written into bytes 12-15 of the request, and
        /// after the OK flag the buffer is filled completely. The buffer is allocated before the
        /// try, so a negative iLength throws OverflowException to the caller instead of producing
        /// false. After a failure inside the try, fileBuffer still has length iLength and may be
        /// partly filled.
        /// </summary>
        public static bool SendComm1(string strIP, string fileName, int iPort, int iLength, out byte[] fileBuffer, out string message)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            message = "";
            bool returnValue = false;
            fileBuffer = new byte[iLength];
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = {0,85,170,255,1,0,0,240,0,0,0,0,0,0,0,0};
                    // Host byte order: on a little-endian machine iLength 1000 becomes E8 03 00 00
                    // in bytes 12-15.
                    byte[] cnt = BitConverter.GetBytes(iLength);
                    Array.Copy(cnt, 0, command, 12, 4);
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        int cnt = 0;
                        DateTime dt = DateTime.Now;
                        // Read may return fewer bytes than asked, so i advances by each count. For
                        // 10000 bytes arriving as 4096, 4096 and 1808, i goes 0, 4096, 8192, 10000
                        // and the loop ends. With iLength 0 nothing is read and the call succeeds.
                        for (int i = 0; i < iLength; i += cnt)
                        {
                            cnt = stream.Read(fileBuffer, i, iLength - i);
                            // A zero count means the peer closed; without this throw i would stop
                            // advancing and the loop would never end. The catch below turns it
                            // into false with this message.
                            if (cnt == 0) throw new IOException("Connection closed before all data was received.");
                        }
                        TimeSpan ts = DateTime.Now - dt;
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                returnValue = false;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;

        }

        /// <summary>
        /// After the OK flag, writes strDateTime as raw ASCII with no length prefix or terminator;
        /// non-ASCII characters go out as '?'. It then reads a 64-byte answer and returns true
        /// whenever those bytes arrive, whatever they contain.
        /// </summary>
        public static bool SendComm2(string strIP, int iPort, string strDateTime, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = {0,85,170,255,2,0,0,240,0,0,0,0,64,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] dt = System.Text.Encoding.ASCII.GetBytes(strDateTime);
                        stream.Write(dt, 0, dt.Length);
                        byte[] command = new byte[64];
                        Utility.ReadBytes(stream, command, 64);
                        // The text comes from bytes 8-63 with NULs removed, as in SendComm0. A
                        // block equal to Return0 yields a fixed text instead, and the call still
                        // reports success.
                        strMessage = Utility.CompareBytes(command, KYCommand.Return0) ? "无数据" :
                           System.Text.Encoding.ASCII.GetString(command, 8, 56).Replace("\0", "").Trim();
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                strMessage = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;

        }

        /// <summary>
        /// Round-trips the local clock: after the OK flag it writes DateTime.Now as yyyyMMddHHmmss
        /// in ASCII and reads 14 bytes back. It succeeds only if the echo is identical, and then
        /// strMessage holds the echoed string. A differing echo returns false with strMessage
        /// empty.
        /// </summary>
        public static bool SendComm3(string strIP, int iPort, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    // Bytes 8-11 and 12-15 both carry 14, the size of the timestamp written and of
                    // the echo read.
                    byte[] command = {0,85,170,255,3,0,0,240,14,0,0,0,14,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        // For four-digit years this format is 14 characters, which lines up with
                        // the 14-byte buffer it is compared with.
                        byte[] dt = System.Text.Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmss"));
                        stream.Write(dt, 0, dt.Length);
                        byte[] rDt = new byte[14];
                        Utility.ReadBytes(stream, rDt, 14);
                        if (Utility.CompareBytes(dt, rDt))
                        {
                            strMessage = System.Text.Encoding.ASCII.GetString(rDt);
                            returnValue = true;
                        }
                        else
                        {
                            returnValue = false;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                strMessage = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// After the OK flag, writes counterList whole, whatever its length. It then reads a
        /// four-byte Int32 and succeeds only when it equals userCnt. A null list throws inside the
        /// try and becomes false with the exception message.
        /// </summary>
        public static bool SendComm4(string strIP, int iPort, byte[] counterList, int userCnt, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = {0,85,170,255,4,0,0,240,0,6,0,0,4,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        stream.Write(counterList, 0, counterList.Length);
                        byte[] command = new byte[4];
                        Utility.ReadBytes(stream, command, 4);
                        // Reply bytes 03 00 00 00 give 3 on a little-endian machine, which passes
                        // only when userCnt is 3.
                        int result = BitConverter.ToInt32(command, 0);
                        if (result == userCnt)
                        {
                            returnValue = true;
                        }
                        else
                        {
                            returnValue = false;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                strMessage = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the data itself: 24 reply bytes decoded as ASCII without trimming, so any NUL
        /// padding stays in the string. An empty string signals failure of any kind. An exception
        /// also fills strMessage, while a non-OK flag leaves it empty.
        /// </summary>
        public static string SendComm5(string strIP, int iPort, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = {0,85,170,255,5,0,0,240,0,0,0,0,24,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] command = new byte[24];
                        Utility.ReadBytes(stream, command, command.Length);
                        // Returning inside the try still runs finally, so the connection is closed
                        // before the caller gets the string.
                        return System.Text.Encoding.ASCII.GetString(command);
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
                return "";
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            // Reached only when the stream reports CanRead as false.
            return "";
        }

        /// <summary>
        /// Same shape as SendComm4 with a fixed expected value: after the OK flag it writes
        /// BankCode whole. It succeeds only when the four-byte reply, read in host byte order,
        /// equals 12; bytes 8-11 of the request also carry 12.
        /// </summary>
        public static bool SendComm6(string strIP, int iPort, out string strMessage, byte[] BankCode)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 6, 0, 0, 240, 12, 0, 0, 0, 4, 0, 0, 0 };
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        stream.Write(BankCode, 0, BankCode.Length);
                        byte[] command = new byte[4];
                        Utility.ReadBytes(stream, command, 4);
                        int result = BitConverter.ToInt32(command, 0);
                        if (result == 12)
                        {
                            returnValue = true;
                        }
                        else
                        {
                            returnValue = false;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                strMessage = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Sends one four-byte status after the OK flag: 1 0 0 0 when Success is true, all zeros
        /// otherwise, the Int32 1 or 0 in little-endian order. Nothing is read back. Every path
        /// returns an empty string except an exception, which yields a fixed non-empty text.
        /// strMessage is always empty.
        /// </summary>
        public static string SendComm7(string strIP, int iPort, bool Success, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            string strResult = "";
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;

                if (stream.CanWrite)
                {
                    // Bytes 8-11 carry 4, the size of the status written below; nothing is read
                    // after the flag, matching the zero in bytes 12-15.
                    byte[] command = {0,85,170,255,7,0,0,240,4,0,0,0,0,0,0,0};
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        if (stream.CanWrite)
                        {
                            byte[] flag1;
                            byte[] flag2;
                            if (Success)
                            {
                                flag1 = new byte[] { 1, 0, 0, 0 };
                                stream.Write(flag1, 0, flag1.Length);
                            }
                            else
                            {
                                flag2 = new byte[] { 0, 0, 0, 0 };
                                stream.Write(flag2, 0, flag2.Length);
                            }
                        }
                        strResult = "";
                    }
                    else
                    {
                        strResult = "";
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = "失败";
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return strResult;
        }

        /// <summary>
        /// First half of the image transfer. The request carries byte 1 and 0xDB in bytes 4-7, the
        /// layout of KYCommand.DB01, plus 4 in bytes 12-15. The OK flag is followed by a four-byte
        /// Int32 length, and a negative one is clamped to 0 and reported as failure. A non-OK flag
        /// sets message to a fixed hexadecimal text.
        /// </summary>
        public static bool DebugAskImageData(string strIP, int iPort, out int iFileLength, out string message)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            iFileLength = 0;
            message = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 1, 0, 0, 0xDB, 0, 0, 0, 0, 4, 0, 0, 0 };
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] cnt = new byte[4];
                        Utility.ReadBytes(stream, cnt, cnt.Length);
                        // Reply bytes 00 00 01 00 give 65536 on a little-endian machine, the value
                        // DebugGetImageData takes as iFileLength.
                        iFileLength = BitConverter.ToInt32(cnt, 0);
                        if (iFileLength < 0)
                        {
                            iFileLength = 0;
                            returnValue = false;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = false;
                        message = "0x55555555";
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                message = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Second half of the image transfer: sends the length in bytes 12-15 and reads exactly
        /// that many bytes. It then appends a timing line to a per-day text file in a pic folder
        /// under the startup path. A failure while writing that line reaches the outer catch, so
        /// the call returns false although fileBuffer is full. A negative length throws before the
        /// try, as in SendComm1.
        /// </summary>
        public static bool DebugGetImageData(string strIP, int iPort, int iFileLength, out byte[] fileBuffer, out string strMessage)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            fileBuffer = new byte[iFileLength];
            strMessage = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 2, 0, 0, 0xDB, 0, 0, 0, 0, 0, 0, 0, 0 };
                    byte[] cnt = BitConverter.GetBytes(iFileLength);
                    Array.Copy(cnt, 0, command, 12, 4);
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        int cnt = 0;
                        DateTime dt = DateTime.Now;
                        // The timer starts after the flag, so ts covers only the data phase, not
                        // connect or handshake.
                        for (int i = 0; i < iFileLength; i += cnt)
                        {
                            cnt = stream.Read(fileBuffer, i, iFileLength - i);
                            if (cnt == 0) throw new IOException("Connection closed before all data was received.");
                        }
                        TimeSpan ts = DateTime.Now - dt;

                        // CreateDirectory returns without error when the folder exists, so it can
                        // run on every call.
                        Directory.CreateDirectory(Application.StartupPath + "\\pic");
                        // true means append, so calls on the same local date add lines to one file
                        // named after that date.
                        StreamWriter sw = new StreamWriter(Application.StartupPath + "\\pic\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt",
                                                            true,
                                                            Encoding.Default);
                        try
                        {
                            // Fields are right-aligned to eight characters: length, elapsed
                            // seconds, and bytes per second divided by 1024. For 204800 bytes in 2
                            // seconds that gives 204800 / 2 / 1024 = 100. A zero TotalSeconds
                            // gives infinity, or NaN for a zero length, rather than an exception.
                            string strInfo = String.Format("{0,8}", iFileLength) + ",\t" +
                                             String.Format("{0,8}", ts.TotalSeconds) + ",\t" +
                                             String.Format("{0,8}", (float)(iFileLength / ts.TotalSeconds / 1024)) +
                                             Environment.NewLine;
                            sw.Write(strInfo);
                        }
                        finally
                        {
                            // Disposing here closes the file even when the write throws; that
                            // exception still reaches the outer catch.
                            if (sw != null) sw.Dispose();
                        }
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                        // This fixed text lacks the 0x prefix used by the Ask methods.
                        strMessage = "55555555";
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                strMessage = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Same exchange as DebugAskImageData with byte 4 set to 3, the layout of KYCommand.DB03.
        /// Errors differ: a non-OK flag leaves message empty, and any exception yields a fixed text
        /// instead of its own message.
        /// </summary>
        public static bool DebugAskWaveData(string strIP, int iPort, out int iFileLength, out string message)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            iFileLength = 0;
            message = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 3, 0, 0, 0xDB, 0, 0, 0, 0, 4, 0, 0, 0 };
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] cnt = new byte[4];
                        Utility.ReadBytes(stream, cnt, cnt.Length);
                        iFileLength = BitConverter.ToInt32(cnt, 0);
                        if (iFileLength < 0)
                        {
                            iFileLength = 0;
                            returnValue = false;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                // The same text is used whatever failed, from a malformed address to a read
                // timeout.
                message = "机器未连接";
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Requests iFileLength bytes with byte 4 set to 4, using the same request layout and read
        /// loop as DebugGetImageData but with no timing or log. Without a message output, every
        /// failure shows only as false.
        /// </summary>
        public static bool DebugGetWaveData(string strIP, int iPort, int iFileLength, out byte[] fileBuffer)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            fileBuffer = new byte[iFileLength];

            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    // The requested length overwrites the four zeros in bytes 12-15, in host byte
                    // order.
                    byte[] command = { 0, 85, 170, 255, 4, 0, 0, 0xDB, 0, 0, 0, 0, 0, 0, 0, 0 };
                    byte[] cnt = BitConverter.GetBytes(iFileLength);
                    Array.Copy(cnt, 0, command, 12, 4);
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        int cnt = 0;
                        for (int i = 0; i < iFileLength; i += cnt)
                        {
                            cnt = stream.Read(fileBuffer, i, iFileLength - i);
                            if (cnt == 0) throw new IOException("Connection closed before all data was received.");
                        }
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Same as DebugAskImageData, including the fixed hexadecimal text on a non-OK flag and the
        /// exception message on failure; only byte 4, here 5, differs.
        /// </summary>
        public static bool DebugAskTextData(string strIP, int iPort, out int iFileLength, out string message)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            iFileLength = 0;
            message = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 5, 0, 0, 0xDB, 0, 0, 0, 0, 4, 0, 0, 0 };
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] cnt = new byte[4];
                        Utility.ReadBytes(stream, cnt, cnt.Length);
                        iFileLength = BitConverter.ToInt32(cnt, 0);
                        if (iFileLength < 0)
                        {
                            iFileLength = 0;
                            returnValue = false;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = false;
                        message = "0x55555555";
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                message = ex.Message;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Byte-6 counterpart of DebugGetWaveData: reads exactly iFileLength bytes after the OK
        /// flag and reports failure only through the return value.
        /// </summary>
        public static bool DebugGetTextData(string strIP, int iPort, int iFileLength, out byte[] fileBuffer)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            fileBuffer = new byte[iFileLength];
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 6, 0, 0, 0xDB, 0, 0, 0, 0, 0, 0, 0, 0 };
                    byte[] cnt = BitConverter.GetBytes(iFileLength);
                    Array.Copy(cnt, 0, command, 12, 4);
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        int cnt = 0;
                        for (int i = 0; i < iFileLength; i += cnt)
                        {
                            cnt = stream.Read(fileBuffer, i, iFileLength - i);
                            if (cnt == 0) throw new IOException("Connection closed before all data was received.");
                        }
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Mirrors DebugAskWaveData with byte 4 set to 7: a non-OK flag leaves message empty, and
        /// exceptions produce the same fixed text.
        /// </summary>
        public static bool DebugAskBinData(string strIP, int iPort, out int iFileLength, out string message)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            iFileLength = 0;
            message = "";
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 7, 0, 0, 0xDB, 0, 0, 0, 0, 4, 0, 0, 0 };
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        byte[] cnt = new byte[4];
                        Utility.ReadBytes(stream, cnt, cnt.Length);
                        iFileLength = BitConverter.ToInt32(cnt, 0);
                        if (iFileLength < 0)
                        {
                            iFileLength = 0;
                            returnValue = false;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                message = "机器未连接";
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Byte-8 counterpart that reads iFileLength bytes as DebugGetTextData does. With
        /// iFileLength 0 the request is still sent and the OK flag still required, but no data is
        /// read.
        /// </summary>
        public static bool DebugGetBinData(string strIP, int iPort, int iFileLength, out byte[] fileBuffer)
        {
            TcpClient client = null;
            NetworkStream stream = null;
            bool returnValue = false;
            fileBuffer = new byte[iFileLength];
            try
            {
                client = new TcpClient();
                IPAddress address = IPAddress.Parse(strIP);
                client.Connect(address, iPort);
                client.ReceiveTimeout = ReceiveTimeOut;
                client.SendTimeout = SendTimeOut;
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                if (stream.CanWrite)
                {
                    byte[] command = { 0, 85, 170, 255, 8, 0, 0, 0xDB, 0, 0, 0, 0, 0, 0, 0, 0 };
                    byte[] cnt = BitConverter.GetBytes(iFileLength);
                    Array.Copy(cnt, 0, command, 12, 4);
                    stream.Write(command, 0, command.Length);
                }
                if (stream.CanRead)
                {
                    byte[] flag = new byte[4];
                    Utility.ReadBytes(stream, flag, 4);
                    if (Utility.CompareBytes(flag, KYCommand.CommReplyOK))
                    {
                        int cnt = 0;
                        for (int i = 0; i < iFileLength; i += cnt)
                        {
                            // Each count is at most iFileLength - i, so i never passes iFileLength
                            // and the loop stops exactly at the end.
                            cnt = stream.Read(fileBuffer, i, iFileLength - i);
                            if (cnt == 0) throw new IOException("Connection closed before all data was received.");
                        }
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
            }
            finally
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            return returnValue;
        }
    }
}
