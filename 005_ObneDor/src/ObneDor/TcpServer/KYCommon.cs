/*
 * Reads, appends, merges and checks banknote record files in the DAT, FSN, KY0, KY1 and 512-byte
 * FSN layouts, and turns their records into SignTypeL2 objects. Most decoding goes through the
 * unpack helpers imported from KYDataLayer1; KY1 records are parsed here field by field. Each
 * layout is a header followed by fixed-size records, so readers size their buffers from the
 * constants below and from the header's image flag, and paged readers seek straight to a page by
 * multiplying the page start by the record size. FileStored joins the pieces: it may convert an
 * FSN file, merges it into a ten-minute bucket file with TwoInOneFile, then reads it back in
 * 500-record pages and inserts each page into the database. Every writer rewrites the header's
 * record count from the file length after it appends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using dorrelia.TortaTra.Framework.KYBLL;
using static dorrelia.TortaTra.Framework.KYBLL.KYDataLayer1;
using System.Windows.Forms;
using KyBll;



namespace ObneDor.TcpServer
{
    /// <summary>
    /// Holds only static members, so all settings and helpers here are shared across the whole
    /// process.
    /// </summary>
    public class KYCommon
    {
        /// <summary>
        /// Read by FileStored for every page: true stores records through InsertSignDataToDb, false
        /// through InsertSignDataToDbWithNoImg. Being public and static, changing it affects every
        /// later call from any thread.
        /// </summary>
        public static bool SaveImage = true;

        private static Dictionary<string, int> _machineDic = new Dictionary<string, int>();

        // 冠字号码文件目录
        private static string GZHM = Application.StartupPath + @"\GZHM files";

        // 老FSN/DAT文件文件格式
        private static int DATsize = 1632, FSNsize = 1644, FSN16size = 512, KY0size = 2156;
        /// <summary>
        /// Header sizes go with the record sizes above: DAT has a 12-byte header and 1632-byte
        /// records; FSN has 32 and 1644; KY0 has 32 and 2156; the 16-bit FSN variants use 512-byte
        /// records after a 32-byte or 512-byte header. Record counts are derived as (length −
        /// header) / record size; for example a 4964-byte FSN file holds (4964 − 32) / 1644 = 3
        /// records.
        /// </summary>
        private static int DAThead = 12, FSNhead = 32, FSN16head = 32, KY0head = 32, FSN512head = 512;

        /// <summary>
        /// Splits a teller table into 96 TellInfo entries of 16 bytes each: bytes i*16 to i*16+7
        /// are the teller and i*16+8 to i*16+15 the password. For entry 2 that is offsets 32–39 and
        /// 40–47. Any buffer whose length is not exactly 1536 (96 × 16) gives null, not a partial
        /// array.
        /// </summary>
        public static TellInfo[] BuilderTells(byte[] buffer)
        {
            if (1536 == buffer.Length)
            {
                TellInfo[] Tells = new TellInfo[96];
                for (int i = 0; i < Tells.Length; i++)
                {
                    byte[] teller = new byte[8];
                    Array.Copy(buffer, i * 16, teller, 0, 8);
                    byte[] password = new byte[8];
                    Array.Copy(buffer, i * 16 + 8, password, 0, 8);
                    Tells[i] = new TellInfo();
                    Tells[i].SetTeller(teller);
                    Tells[i].SetPassword(password);
                }
                return Tells;
            }
            else
                return null;
        }

        #region 从文件读数据

        /// <summary>
        /// Reads the 12-byte DAT header for the record count, then reads up to that many 1632-byte
        /// records and decodes each in two steps (L1, then L2). It stops early once a read returns
        /// zero bytes. Any exception inside one iteration is swallowed, so a record that fails to
        /// decode is just missing from the list. The result is never null; a file with no records
        /// gives an empty list.
        /// </summary>
        public static List<SignTypeL2> ReadFromDAT(string filePath)
        {
            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesDataHead = new byte[DAThead];
                // Reading the header leaves the stream at the first record, which the loop below
                // depends on.
                streamRevData.Read(bytesDataHead, 0, bytesDataHead.Length);
                DataHead dataHead = unPack_DataHead_L1(bytesDataHead);

                byte[] bytesSignTypeL1 = new byte[DATsize];
                for (int i = 0; i < dataHead.Count; i++)
                {
                    try
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(unPack_SignType_L1(bytesSignTypeL1));
                            signList.Add(sign);
                        }
                        else
                            break;
                    }
                    catch (Exception)
                    {
                       
                    }
                }
            }
            return signList;
        }

        //分页读取DAT文件
        public static List<SignTypeL2> ReadFromDATInPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // The count comes from the file length, not the header: (length − 12) / 1632, with
            // integer division dropping any partial trailing record. It is set before the file is
            // opened, so a missing file throws before any out value matters.
            FileInfo oFile = new FileInfo(filePath);
            count = (int)(oFile.Length - DAThead) / DATsize;
            // Ceiling division: 1001 records at 500 per page give (1001 + 499) / 500 = 3 pages. A
            // numPerPage of zero throws DivideByZeroException.
            totalPage = (count + (numPerPage - 1)) / numPerPage;

            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesDataHead = new byte[DAThead];
                streamRevData.Read(bytesDataHead, 0, bytesDataHead.Length);
                DataHead dataHead = unPack_DataHead_L1(bytesDataHead);

                byte[] bytesSignTypeL1 = new byte[DATsize];

                // The seek is relative to the current position, which is just past the 12-byte
                // header, so page p begins at 12 + (p − 1)·numPerPage·1632. Page 3 at 500 per page
                // skips 1000 records, 1,632,000 bytes. The product is computed in int and then
                // widened to long.
                long seek = (page - 1) * numPerPage * DATsize;
                streamRevData.Seek(seek, SeekOrigin.Current);

                // The index is the absolute record number, so the loop ends at the header's count
                // or at the end of the page, whichever comes first. A zero-byte read moves on to
                // the next index instead of breaking, so the remaining iterations each read
                // nothing.
                for (long i = (page - 1) * numPerPage; i < dataHead.Count && i < page * numPerPage; i++)
                {
                    try
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(unPack_SignType_L1(bytesSignTypeL1));
                            signList.Add(sign);
                        }
                        else
                            continue;
                    }
                    catch (Exception)
                    {
                     
                    }
                }
            }
            return signList;
        }

        /// <summary>
        /// Reads the 32-byte FSN header (two unpack steps) and then up to the header's count of
        /// records. If the header is not recognised as FSN the method returns null instead of a
        /// list. Records are decoded with UnPack_FSNData and an empty format string; there is no
        /// try here, so an exception from one record reaches the caller.
        /// </summary>
        public static List<SignTypeL2> ReadFromFSN(string filePath)
        {
            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[FSNhead];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[FSNsize];
                if (fsnHead.IsFsnFile)
                {
                    // With the header's image flag clear, each record is only 100 bytes, so the
                    // buffer shrinks before the first read.
                    if (!fsnHead.HaveImg)
                        bytesSignTypeL1 = new byte[100];
                    for (int i = 0; i < fsnHead.Count; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) <= 0)
                            break;
                        else
                        {
                            SignTypeL2 sign = unPack_SignType_L2(UnPack_FSNData(bytesSignTypeL1, ""));
                            signList.Add(sign);
                        }
                    }
                }
                else
                    signList = null;
            }
            return signList;
        }

        //读取KY0文件
        public static List<SignTypeL2> ReadFromKY0(string filePath)
        {
            // Same flow as ReadFromFSN, using the FSN header unpacker, but with 2156-byte image
            // records decoded with the "JPG" format. Each record has its own try, so records that
            // fail to decode are dropped while the rest are still returned.
            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[KY0head];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[KY0size];
                if (fsnHead.IsFsnFile)
                {
                    if (!fsnHead.HaveImg)
                        bytesSignTypeL1 = new byte[100];
                    for (int i = 0; i < fsnHead.Count; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) <= 0)
                            break;
                        else
                        {
                            try
                            {
                                SignTypeL2 sign = unPack_SignType_L2(UnPack_FSNData(bytesSignTypeL1, "JPG"));
                                signList.Add(sign);
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
                else
                    signList = null;
            }
            return signList;
        }

        //分页读取FSN文件
        public static List<SignTypeL2> ReadFromFSNInPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // The first count assumes 1644-byte image records; it is worked out again below once
            // the header shows whether images are present. FileStored calls this with page 1 and
            // one record per page just to get that count.
            FileInfo oFile = new FileInfo(filePath);
            count = (int)(oFile.Length - FSNhead) / FSNsize;
            totalPage = (count + (numPerPage - 1)) / numPerPage;

            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[FSNhead];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[FSNsize];
                if (fsnHead.IsFsnFile)
                {
                    if (!fsnHead.HaveImg)
                    {
                        bytesSignTypeL1 = new byte[100];
                        // Image-free records are 100 bytes, so a file of 32 + 5000 bytes holds 50
                        // records and, at 20 per page, (50 + 19) / 20 = 3 pages.
                        count = (int)(oFile.Length - FSNhead) / 100;
                        totalPage = (count + (numPerPage - 1)) / numPerPage;
                    }

                    // The seek steps by the record length chosen above, so page offsets match both
                    // the 1644-byte and the 100-byte layout.
                    long seek = (page - 1) * numPerPage * bytesSignTypeL1.Length;
                    streamRevData.Seek(seek, SeekOrigin.Current);

                    for (long i = (page - 1) * numPerPage; i < fsnHead.Count && i < page * numPerPage; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(UnPack_FSNData(bytesSignTypeL1, ""));
                            signList.Add(sign);
                        }
                        else
                            continue;
                    }
                }
                else
                {
                    // An unrecognised header gives null together with zero count and pages, so
                    // callers can tell it apart from an empty page.
                    signList = null;
                    totalPage = 0;
                    count = 0;
                }
            }
            return signList;
        }


        //分页读取512格式FSN文件
        public static List<SignTypeL2> ReadFrom512FSNInPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // Uses a 512-byte header and 512-byte records, so the count is (length − 512) / 512; a
            // 5632-byte file holds 10. Records are decoded by UnPack_KyFSNData with the "16BMP"
            // format, while the header still goes through the FSN header unpacker.
            FileInfo oFile = new FileInfo(filePath);
            count = (int)(oFile.Length - FSN512head) / FSN16size;
            totalPage = (count + (numPerPage - 1)) / numPerPage;

            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[FSN512head];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[FSN16size];
                if (fsnHead.IsFsnFile)
                {
                    if (!fsnHead.HaveImg)
                        bytesSignTypeL1 = new byte[100];

                    // The stream is already past the 512-byte header, so page 2 at 50 per page
                    // skips a further 50 × 512 = 25,600 bytes.
                    long seek = (page - 1) * numPerPage * FSN16size;
                    streamRevData.Seek(seek, SeekOrigin.Current);

                    for (long i = (page - 1) * numPerPage; i < fsnHead.Count && i < page * numPerPage; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(UnPack_KyFSNData(bytesSignTypeL1, "16BMP"));
                            signList.Add(sign);
                        }
                        else
                            continue;
                    }
                }
                else
                {
                    signList = null;
                    totalPage = 0;
                    count = 0;
                }
            }
            return signList;
        }

        //分页读取16位旧版FSN文件
        public static List<SignTypeL2> ReadFromOld16FSNInPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // Same as the 512-header reader except that the header is the 32-byte FSN header, so
            // the count is (length − 32) / 512. IsKyOldFSN tells this layout apart from the
            // 1644-byte FSN layout.
            FileInfo oFile = new FileInfo(filePath);
            count = (int)(oFile.Length - FSNhead) / FSN16size;
            totalPage = (count + (numPerPage - 1)) / numPerPage;

            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[FSNhead];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[FSN16size];
                if (fsnHead.IsFsnFile)
                {
                    if (!fsnHead.HaveImg)
                        bytesSignTypeL1 = new byte[100];

                    // Page p starts at 32 + (p − 1)·numPerPage·512 bytes from the start of the
                    // file.
                    long seek = (page - 1) * numPerPage * FSN16size;
                    streamRevData.Seek(seek, SeekOrigin.Current);

                    for (long i = (page - 1) * numPerPage; i < fsnHead.Count && i < page * numPerPage; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(UnPack_KyFSNData(bytesSignTypeL1, "16BMP"));
                            signList.Add(sign);
                        }
                        else
                            continue;
                    }
                }
                else
                {
                    signList = null;
                    totalPage = 0;
                    count = 0;
                }
            }
            return signList;
        }

        //分页读取KY0文件
        public static List<SignTypeL2> ReadFromKY0InPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // Like ReadFromFSNInPage but with 2156-byte records decoded with "JPG". Unlike
            // ReadFromKY0, there is no per-record try, so a record that fails to decode ends the
            // call with an exception.
            FileInfo oFile = new FileInfo(filePath);
            count = (int)(oFile.Length - KY0head) / KY0size;
            totalPage = (count + (numPerPage - 1)) / numPerPage;

            List<SignTypeL2> signList = new List<SignTypeL2>();
            using (FileStream streamRevData = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] bytesFSNHeand = new byte[KY0head];
                streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));

                byte[] bytesSignTypeL1 = new byte[KY0size];
                if (fsnHead.IsFsnFile)
                {
                    if (!fsnHead.HaveImg)
                    {
                        bytesSignTypeL1 = new byte[100];
                        // Image-free KY0 records are 100 bytes, so count and pages are recomputed
                        // from the same header length with that size.
                        count = (int)(oFile.Length - KY0head) / 100;
                        totalPage = (count + (numPerPage - 1)) / numPerPage;
                    }

                    long seek = (page - 1) * numPerPage * bytesSignTypeL1.Length;
                    streamRevData.Seek(seek, SeekOrigin.Current);

                    for (long i = (page - 1) * numPerPage; i < fsnHead.Count && i < page * numPerPage; i++)
                    {
                        if (streamRevData.Read(bytesSignTypeL1, 0, bytesSignTypeL1.Length) > 0)
                        {
                            SignTypeL2 sign = unPack_SignType_L2(UnPack_FSNData(bytesSignTypeL1, "JPG"));
                            signList.Add(sign);
                        }
                        else
                            continue;
                    }
                }
                else
                {
                    signList = null;
                    totalPage = 0;
                    count = 0;
                }
            }
            return signList;
        }

        /// <summary>
        /// Parses KY1 files field by field instead of through the unpack helpers. The 12-byte
        /// header is an ASCII "KY1" tag, one ASCII image flag and an eight-digit ASCII record
        /// count. Each record's fields sit at fixed byte offsets; text fields are read as ASCII,
        /// with NUL bytes removed and whitespace trimmed. Exceptions from parsing a record are not
        /// caught, so one bad numeric field ends the whole read.
        /// </summary>
        public static List<SignTypeL2> ReadFromKY1(string filePath)
        {
            List<SignTypeL2> signList = new List<SignTypeL2>();

            using (FileStream curFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                int nDataEnd = 0;
                int nSignLen = 0;
                string strFormat = "FSN";

                byte[] temp = new byte[12];
                curFileStream.Read(temp, 0, temp.Length);

                string strHead = "";
                // Only the first three header bytes form the tag; any other value makes the method
                // return null, and the using block still closes the stream.
                strHead = Encoding.ASCII.GetString(temp, 0, 3);

                if (strHead != "KY1")
                {
                    return null;
                }

                strHead = Encoding.ASCII.GetString(temp, 3, 1);
                // Flag '0' means 1768-byte records with no image and '1' means 2280-byte records
                // that carry a JPG image.
                if (strHead == "0")
                {	// 无图像
                    nSignLen = 1768;
                    strFormat = "FSN";
                }
                else if (strHead == "1")
                {	// 有图像
                    nSignLen = 2280;
                    strFormat = "JPG";
                }

                // The record count is eight ASCII digits; "00000250" parses to 250, and non-digit
                // text throws FormatException.
                nDataEnd = int.Parse(Encoding.ASCII.GetString(temp, 4, 8));

                // Records are read one after another from just past the header, each into a fresh
                // buffer of the record length.
                for (int i = 0; i < nDataEnd; i++)
                {
                    temp = new byte[nSignLen];
                    curFileStream.Read(temp, 0, temp.Length);

                    Encoding ec = Encoding.ASCII;
                    SignTypeL2 signs = new SignTypeL2();

                    // This field turns NULs into spaces before trimming, where the other fields
                    // remove them, so NULs inside the value become spaces.
                    signs.UserNum = ec.GetString(temp, 0, 8).Replace('\0', ' ').Trim();

                    // The timestamp is 14 ASCII digits in yyyyMMddHHmmss order; if it does not
                    // parse, the exception is swallowed and Date keeps its default value.
                    strHead = ec.GetString(temp, 8, 14).Replace("\0", "").Trim();
                    try
                    {
                        signs.Date = DateTime.ParseExact(strHead, "yyyyMMddHHmmss", null);
                    }
                    catch (Exception) { }

                    signs.BatchNum = ec.GetString(temp, 22, 14).Replace("\0", "").Trim();

                    // Bytes 36–39 are skipped. Byte 40 is the slope, and byte 41 is a status code
                    // from 0 to 3 that maps to one of four labels; any other value gets the
                    // fallback label.
                    signs.Slope = temp[40];
                    switch (temp[41])
                    {
                        case 0:
                            signs.True = "疑币";
                            break;
                        case 1:
                            signs.True = "真币";
                            break;
                        case 2:
                            signs.True = "残币";
                            break;
                        case 3:
                            signs.True = "旧币";
                            break;
                        default:
                            signs.True = "未定义";
                            break;
                    }

                    // Error code at 42–45, currency at 46–48 and version at 49–52 follow one
                    // another with no gaps.
                    signs.ErrorCode = ec.GetString(temp, 42, 4).Replace("\0", "").Trim();
                    signs.Currency = ec.GetString(temp, 46, 3).Replace("\0", "").Trim();
                    signs.Version = ec.GetString(temp, 49, 4).Replace("\0", "").Trim();
                    // Value is six ASCII digits; blank or non-numeric text throws, and since
                    // nothing here catches it, the whole read fails.
                    signs.Value = int.Parse(ec.GetString(temp, 53, 6).Replace("\0", "").Trim());
                    // Sign number at 59–70; byte 71 is skipped, then area (72–76), branch (77–91)
                    // and node (92–106); bytes 107–111 are skipped before the company field.
                    signs.Sign = ec.GetString(temp, 59, 12).Replace("\0", "").Trim();
                    signs.AreaCode = ec.GetString(temp, 72, 5).Replace("\0", "").Trim();
                    signs.BranchCode = ec.GetString(temp, 77, 15).Replace("\0", "").Trim();
                    signs.NodeCode = ec.GetString(temp, 92, 15).Replace("\0", "").Trim();
                    signs.Company = ec.GetString(temp, 112, 6).Replace("\0", "").Trim();
                    signs.MachineKindCode = ec.GetString(temp, 118, 13).Replace("\0", "").Trim();
                    signs.MachineMac = ec.GetString(temp, 131, 24).Replace("\0", "").Trim();

                    // A two-letter machine type code maps to a label; an unknown code leaves
                    // MachineType unset instead of using a fallback.
                    strHead = ec.GetString(temp, 155, 2).Replace("\0", "").Trim();
                    if (strHead == "AD")
                        signs.MachineType = "A类点钞机";
                    else if (strHead == "DX")
                        signs.MachineType = "大型清分机";
                    else if (strHead == "ZX")
                        signs.MachineType = "中型清分机";
                    else if (strHead == "XX")
                        signs.MachineType = "小型清分机";
                    else if (strHead == "YK")
                        signs.MachineType = "一口半清分机";
                    else if (strHead == "CR")
                        signs.MachineType = "存取款一体机";
                    else if (strHead == "AT")
                        signs.MachineType = "ATM取款机";
                    else if (strHead == "QT")
                        signs.MachineType = "其他机具";

                    strHead = ec.GetString(temp, 157, 12).Replace("\0", "").Trim();
                    // The IP is 12 ASCII digits, three per octet with leading zeros; int.Parse
                    // drops those zeros, so "001" becomes "1". Fewer than 12 characters after
                    // trimming make Substring throw.
                    signs.IP = string.Format("{0}.{1}.{2}.{3}", int.Parse(strHead.Substring(0, 3)), int.Parse(strHead.Substring(3, 3)), int.Parse(strHead.Substring(6, 3)), int.Parse(strHead.Substring(9, 3)));

                    // Bytes 169–175 are skipped; byte 176 is a work mode from 1 to 4, and any
                    // other value gets the fallback label.
                    switch (temp[176])
                    {
                        case 1:
                            signs.WorkMode = "点钞";
                            break;
                        case 2:
                            signs.WorkMode = "流通";
                            break;
                        case 3:
                            signs.WorkMode = "ATM";
                            break;
                        case 4:
                            signs.WorkMode = "残损币";
                            break;
                        default:
                            signs.WorkMode = "未定义";
                            break;
                    }

                    signs.Color = ec.GetString(temp, 177, 2).Replace("\0", "").Trim();

                    // The business code field is five bytes; four-letter codes match because the
                    // padding NUL is removed and the text trimmed. Unknown codes leave
                    // BusinessType unset.
                    strHead = ec.GetString(temp, 179, 5).Replace("\0", "").Trim();
                    if (strHead == "GZHM")
                        signs.BusinessType = "号码记录";
                    else if (strHead == "XJLZ")
                        signs.BusinessType = "现金流转";
                    else if (strHead == "GMCK")
                        signs.BusinessType = "柜面存款";
                    else if (strHead == "GMQK")
                        signs.BusinessType = "柜面取款";
                    else if (strHead == "C&AQK")
                        signs.BusinessType = "自助设备取款";
                    else if (strHead == "C&ACK")
                        signs.BusinessType = "自助设备存款";
                    else if (strHead == "C&AJC")
                        signs.BusinessType = "自助设备配钞";

                    // Transaction code at 184–203; bytes 204–207 are skipped, byte 208 is the note
                    // exit number, then cash box (209–216) and ATM code (217–224).
                    signs.TranCode = ec.GetString(temp, 184, 20).Replace("\0", "").Trim();
                    signs.NoteExitNum = temp[208];
                    signs.CashBox = ec.GetString(temp, 209, 8).Replace("\0", "").Trim();
                    signs.ATMCode = ec.GetString(temp, 217, 8).Replace("\0", "").Trim();

                    // The image payload starts at offset 232 and fills the rest of the record: 232
                    // + 1536 = 1768 bytes without an image and 232 + 2048 = 2280 with one.
                    if (strFormat == "FSN")
                    {	// 没有图像
                        signs.ImageType = "";
                        signs.imageData = new byte[1536];
                    }
                    else if (strFormat == "JPG")
                    {	// 有图像
                        signs.ImageType = "JPG";
                        signs.imageData = new byte[2048];
                    }
                    Array.Copy(temp, 232, signs.imageData, 0, signs.imageData.Length);

                    signList.Add(signs);
                }
            }

            return signList;
        }

        //分页读取KY1文件
        public static List<SignTypeL2> ReadFromKY1InPage(string filePath, int page, int numPerPage, out int totalPage, out int count)
        {
            // Uses the same field layout as ReadFromKY1, but takes count and pages from the
            // header's digits and seeks straight to the requested page. UserNum has its NULs
            // removed here, not replaced with spaces.
            List<SignTypeL2> signList = new List<SignTypeL2>();

            using (FileStream curFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The out values are set before the tag check, so they already hold zero when the
                // method returns null for a non-KY1 file.
                totalPage = 0;
                count = 0;
                int nSignLen = 0;
                string strFormat = "FSN";

                byte[] temp = new byte[12];
                curFileStream.Read(temp, 0, temp.Length);

                string strHead = "";
                strHead = Encoding.ASCII.GetString(temp, 0, 3);

                if (strHead != "KY1")
                {
                    return null;
                }

                strHead = Encoding.ASCII.GetString(temp, 3, 1);
                if (strHead == "0")
                {	// 无图像
                    nSignLen = 1768;
                    strFormat = "FSN";
                }
                else if (strHead == "1")
                {	// 有图像
                    nSignLen = 2280;
                    strFormat = "JPG";
                }

                count = int.Parse(Encoding.ASCII.GetString(temp, 4, 8));
                // 1234 records at 500 per page give 3 pages; page 3 skips 1000 records (1000 ×
                // 2280 bytes for image files) and returns records 1000–1233.
                totalPage = (count + numPerPage - 1) / numPerPage;

                long seek = (page - 1) * numPerPage * nSignLen;
                curFileStream.Seek(seek, SeekOrigin.Current);

                // The loop is bounded by the header's count, not the file length, so it asks for
                // the same number of records even if the file is shorter.
                for (int i = (page - 1) * numPerPage; i < count && i < page * numPerPage; i++)
                {
                    temp = new byte[nSignLen];
                    curFileStream.Read(temp, 0, temp.Length);

                    Encoding ec = Encoding.ASCII;
                    SignTypeL2 signs = new SignTypeL2();

                    signs.UserNum = ec.GetString(temp, 0, 8).Replace("\0", "").Trim();

                    strHead = ec.GetString(temp, 8, 14).Replace("\0", "").Trim();
                    try
                    {
                        signs.Date = DateTime.ParseExact(strHead, "yyyyMMddHHmmss", null);
                    }
                    catch (Exception) { }

                    signs.BatchNum = ec.GetString(temp, 22, 14).Replace("\0", "").Trim();

                    signs.Slope = temp[40];
                    switch (temp[41])
                    {
                        case 0:
                            signs.True = "疑币";
                            break;
                        case 1:
                            signs.True = "真币";
                            break;
                        case 2:
                            signs.True = "残币";
                            break;
                        case 3:
                            signs.True = "旧币";
                            break;
                        default:
                            signs.True = "未定义";
                            break;
                    }

                    signs.ErrorCode = ec.GetString(temp, 42, 4).Replace("\0", "").Trim();
                    signs.Currency = ec.GetString(temp, 46, 3).Replace("\0", "").Trim();
                    signs.Version = ec.GetString(temp, 49, 4).Replace("\0", "").Trim();
                    signs.Value = int.Parse(ec.GetString(temp, 53, 6).Replace("\0", "").Trim());
                    signs.Sign = ec.GetString(temp, 59, 12).Replace("\0", "").Trim();
                    signs.AreaCode = ec.GetString(temp, 72, 5).Replace("\0", "").Trim();
                    signs.BranchCode = ec.GetString(temp, 77, 15).Replace("\0", "").Trim();
                    signs.NodeCode = ec.GetString(temp, 92, 15).Replace("\0", "").Trim();
                    signs.Company = ec.GetString(temp, 112, 6).Replace("\0", "").Trim();
                    signs.MachineKindCode = ec.GetString(temp, 118, 13).Replace("\0", "").Trim();
                    signs.MachineMac = ec.GetString(temp, 131, 24).Replace("\0", "").Trim();

                    strHead = ec.GetString(temp, 155, 2).Replace("\0", "").Trim();
                    if (strHead == "AD")
                        signs.MachineType = "A类点钞机";
                    else if (strHead == "DX")
                        signs.MachineType = "大型清分机";
                    else if (strHead == "ZX")
                        signs.MachineType = "中型清分机";
                    else if (strHead == "XX")
                        signs.MachineType = "小型清分机";
                    else if (strHead == "YK")
                        signs.MachineType = "一口半清分机";
                    else if (strHead == "CR")
                        signs.MachineType = "存取款一体机";
                    else if (strHead == "AT")
                        signs.MachineType = "ATM取款机";
                    else if (strHead == "QT")
                        signs.MachineType = "其他机具";

                    strHead = ec.GetString(temp, 157, 12).Replace("\0", "").Trim();
                    signs.IP = string.Format("{0}.{1}.{2}.{3}", int.Parse(strHead.Substring(0, 3)), int.Parse(strHead.Substring(3, 3)), int.Parse(strHead.Substring(6, 3)), int.Parse(strHead.Substring(9, 3)));

                    switch (temp[176])
                    {
                        case 1:
                            signs.WorkMode = "点钞";
                            break;
                        case 2:
                            signs.WorkMode = "流通";
                            break;
                        case 3:
                            signs.WorkMode = "ATM";
                            break;
                        case 4:
                            signs.WorkMode = "残损币";
                            break;
                        default:
                            signs.WorkMode = "未定义";
                            break;
                    }

                    signs.Color = ec.GetString(temp, 177, 2).Replace("\0", "").Trim();

                    strHead = ec.GetString(temp, 179, 5).Replace("\0", "").Trim();
                    if (strHead == "GZHM")
                        signs.BusinessType = "号码记录";
                    else if (strHead == "XJLZ")
                        signs.BusinessType = "现金流转";
                    else if (strHead == "GMCK")
                        signs.BusinessType = "柜面存款";
                    else if (strHead == "GMQK")
                        signs.BusinessType = "柜面取款";
                    else if (strHead == "C&AQK")
                        signs.BusinessType = "自助设备取款";
                    else if (strHead == "C&ACK")
                        signs.BusinessType = "自助设备存款";
                    else if (strHead == "C&AJC")
                        signs.BusinessType = "自助设备配钞";

                    signs.TranCode = ec.GetString(temp, 184, 20).Replace("\0", "").Trim();
                    signs.NoteExitNum = temp[208];
                    signs.CashBox = ec.GetString(temp, 209, 8).Replace("\0", "").Trim();
                    signs.ATMCode = ec.GetString(temp, 217, 8).Replace("\0", "").Trim();

                    if (strFormat == "FSN")
                    {	// 没有图像
                        signs.ImageType = "";
                        signs.imageData = new byte[1536];
                    }
                    else if (strFormat == "JPG")
                    {	// 有图像
                        signs.ImageType = "JPG";
                        signs.imageData = new byte[2048];
                    }
                    Array.Copy(temp, 232, signs.imageData, 0, signs.imageData.Length);

                    signList.Add(signs);
                }
            }

            return signList;
        }
        #endregion

        #region 写文件

        //写文件
        public static bool Write2File(string strFileName, byte[] buffer)
        {
            // Creates or truncates the file and writes the whole buffer. Any exception, such as a
            // missing directory or no write access, is turned into false.
            try
            {
                using (FileStream curFileStream = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
                {
                    curFileStream.Write(buffer, 0, buffer.Length);
                    curFileStream.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //向文件尾追加数据
        public static bool Append2File(string filePath, string fileName, byte[] buffer)
        {
            // Adds the records in an uploaded buffer to fileName, choosing the layout from its
            // extension. The buffer must be one header plus a whole number of records. Its header
            // is written only when the file does not exist yet; later buffers add only records.
            // After appending, the header count is rewritten from the new file length. Any
            // exception gives false.
            try
            {
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);

                // Upper-casing the extension lets ".dat" and ".DAT" take the same branch.
                string extend = Path.GetExtension(fileName).ToUpper();

                //非整数时，返回false,可以改变提示用户 
                if (extend == ".DAT")
                {
                    // A 12 + 2 × 1632 = 3276-byte buffer is accepted and a 3277-byte one is not. A
                    // 12-byte buffer holds zero records and only refreshes the count.
                    if ((buffer.Length - 12) % DATsize == 0)            //老版本DAT文件
                    {
                        // A new file takes the buffer's 12-byte header as it is; its count field
                        // is overwritten below.
                        if (!File.Exists(fileName))
                        {
                            //老版本DataHead是12位
                            using (FileStream newUploadedFileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                            {
                                newUploadedFileStream.Write(buffer, 0, 12);
                                newUploadedFileStream.Close();
                            }
                        }
                        using (FileStream newUploadedFileStream_1 = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                        {
                            newUploadedFileStream_1.Write(buffer, 12, buffer.Length - 12);
                            newUploadedFileStream_1.Close();
                        }

                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(fileName);
                            long len = (finfo.Length - 12) / DATsize;

                            // The DAT count is eight zero-padded ASCII digits at offset 4, so 1234
                            // records are written as "00001234". Working it out from the length
                            // keeps it right after any number of appends.
                            string strLen = len.ToString("D8");
                            byte[] bl = Encoding.ASCII.GetBytes(strLen);
                            updateFileStream.Seek(4, SeekOrigin.Begin);
                            updateFileStream.Write(bl, 0, bl.Length);
                            updateFileStream.Close();
                        }
                        return true;
                    }
                }
                else if (extend == ".FSN")
                {
                    // FSN buffers must be 32 + n × 1644 bytes; three records make 4964.
                    if ((buffer.Length - 32) % FSNsize == 0)            //老版本FSN文件
                    {
                        if (!File.Exists(fileName))
                        {
                            using (FileStream newUploadedFileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                            {
                                newUploadedFileStream.Write(buffer, 0, 32);
                                newUploadedFileStream.Close();
                            }
                        }
                        using (FileStream newUploadedFileStream_1 = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                        {
                            newUploadedFileStream_1.Write(buffer, 32, buffer.Length - 32);
                            newUploadedFileStream_1.Close();
                        }

                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(fileName);
                            long len = (finfo.Length - 32) / FSNsize;

                            // The FSN count is a four-byte unsigned integer at offset 20, in
                            // BitConverter's byte order for the running machine.
                            byte[] count = BitConverter.GetBytes((uint)len);
                            updateFileStream.Seek(20, SeekOrigin.Begin);
                            updateFileStream.Write(count, 0, count.Length);
                            updateFileStream.Close();
                        }
                        return true;
                    }
                }
                else if (extend == ".KY0")
                {
                    // KY0 buffers must be 32 + n × 2156 bytes, and the count is stored like the
                    // FSN count, at offset 20.
                    if ((buffer.Length - 32) % KY0size == 0)            //KY0文件
                    {
                        if (!File.Exists(fileName))
                        {
                            using (FileStream newUploadedFileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                            {
                                newUploadedFileStream.Write(buffer, 0, 32);
                                newUploadedFileStream.Close();
                            }
                        }
                        using (FileStream newUploadedFileStream_1 = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                        {
                            newUploadedFileStream_1.Write(buffer, 32, buffer.Length - 32);
                            newUploadedFileStream_1.Close();
                        }

                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(fileName);
                            long len = (finfo.Length - 32) / KY0size;

                            byte[] count = BitConverter.GetBytes((uint)len);
                            updateFileStream.Seek(20, SeekOrigin.Begin);
                            updateFileStream.Write(count, 0, count.Length);
                            updateFileStream.Close();
                        }
                        return true;
                    }
                }
                // An unknown extension, or a length that does not fit the record size, gives false
                // without writing to the file, though the directory may already have been created.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region 数据文件日志转换和存储

        //把两份备份文件合并
        public static bool TwoInOneFile(string socFile, string desFile)
        {
            // Merges socFile into desFile. If desFile does not exist yet, socFile is just renamed
            // to it. Otherwise socFile's records, without its header, are appended to desFile and
            // desFile's count is rewritten, and socFile is left in place. The extension test is
            // case-sensitive; an extension that matches no branch adds nothing but still gives
            // true.
            bool r = false;
            try
            {
                if (!File.Exists(desFile))
                {
                    File.Move(socFile, desFile);
                }
                else
                {
                    string s = Path.GetExtension(desFile); ;

                    if (s == ".KY0")
                    {
                        using (FileStream desStream = new FileStream(desFile, FileMode.Append, FileAccess.Write))
                        {
                            using (FileStream socStream = new FileStream(socFile, FileMode.Open, FileAccess.Read))
                            {
                                byte[] bys = new byte[KY0size];
                                // Reading only the header length into the record buffer steps past
                                // the source header; the loop then copies whole records only, so a
                                // trailing partial record is not copied.
                                socStream.Read(bys, 0, KY0head);
                                while (socStream.Read(bys, 0, bys.Length) == KY0size)
                                    desStream.Write(bys, 0, bys.Length);
                            }
                        }


                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(desFile, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(desFile);
                            // KY0 and FSN keep the count as a four-byte integer at offset 20; DAT
                            // and KY1 keep it as eight ASCII digits at offset 4.
                            long len = (finfo.Length - KY0head) / KY0size;

                            byte[] bl = BitConverter.GetBytes((uint)len);
                            updateFileStream.Seek(20, SeekOrigin.Begin);
                            updateFileStream.Write(bl, 0, bl.Length);
                            updateFileStream.Close();
                        }
                    }
                    else if (s == ".DAT")
                    {
                        using (FileStream desStream = new FileStream(desFile, FileMode.Append, FileAccess.Write))
                        {
                            using (FileStream socStream = new FileStream(socFile, FileMode.Open, FileAccess.Read))
                            {
                                byte[] bys = new byte[DATsize];
                                socStream.Read(bys, 0, DAThead);
                                while (socStream.Read(bys, 0, bys.Length) == DATsize)
                                    desStream.Write(bys, 0, bys.Length);

                            }
                        }

                        using (FileStream updateFileStream = new FileStream(desFile, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(desFile);
                            long len = (finfo.Length - DAThead) / DATsize;

                            string strLen = len.ToString("D8");
                            byte[] bl = Encoding.ASCII.GetBytes(strLen);
                            updateFileStream.Seek(4, SeekOrigin.Begin);
                            updateFileStream.Write(bl, 0, bl.Length);
                            updateFileStream.Close();
                        }
                    }
                    else if (s == ".FSN")
                    {
                        using (FileStream desStream = new FileStream(desFile, FileMode.Append, FileAccess.Write))
                        {
                            using (FileStream socStream = new FileStream(socFile, FileMode.Open, FileAccess.Read))
                            {
                                byte[] bys = new byte[FSNsize];
                                socStream.Read(bys, 0, FSNhead);
                                while (socStream.Read(bys, 0, bys.Length) == FSNsize)
                                    desStream.Write(bys, 0, bys.Length);
                            }
                        }

                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(desFile, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(desFile);
                            long len = (finfo.Length - FSNhead) / FSNsize;

                            byte[] bl = BitConverter.GetBytes((uint)len);
                            updateFileStream.Seek(20, SeekOrigin.Begin);
                            updateFileStream.Write(bl, 0, bl.Length);
                            updateFileStream.Close();
                        }
                    }
                    else if (s == ".KY1")
                    {
                        int recordSize = 1768;
                        using (FileStream desStream = new FileStream(desFile, FileMode.Append, FileAccess.Write))
                        {
                            using (FileStream socStream = new FileStream(socFile, FileMode.Open, FileAccess.Read))
                            {
                                // The fourth header byte gives the record size, as in ReadFromKY1:
                                // '1' means 2280-byte records with a JPG, otherwise 1768 bytes.
                                byte[] bys = new byte[1768];
                                socStream.Read(bys, 0, 12);
                                if (bys[3] == '1')
                                    bys = new byte[recordSize = 2280];
                                // Only full reads of the source's record size are copied.
                                while (socStream.Read(bys, 0, bys.Length) == recordSize)
                                    desStream.Write(bys, 0, bys.Length);

                            }
                        }

                        //将文件信息写入头中（2位0~7）
                        using (FileStream updateFileStream = new FileStream(desFile, FileMode.Open, FileAccess.Write))
                        {
                            FileInfo finfo = new FileInfo(desFile);
                            // The count is divided by the source's record size, so both files are
                            // expected to share the same image flag.
                            long len = (finfo.Length - 12) / recordSize;

                            string strLen = len.ToString("D8");
                            byte[] bl = Encoding.ASCII.GetBytes(strLen);
                            updateFileStream.Seek(4, SeekOrigin.Begin);
                            updateFileStream.Write(bl, 0, bl.Length);
                            updateFileStream.Close();
                        }
                    }
                }
                r = true;
                return r;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //存储日志文件并上传
        public static bool FileStored(string fileName, string machineMac, string branchNumber,
            string nodeNumber, bool saveFile, out int signCnt, out string date)
        {
            // Handles an uploaded file. With saveFile set, an FSN file is first rewritten by
            // FsnToFsn2 and then merged into a bucket file named from the current hour and
            // ten-minute slot. The file is then read in 500-record pages; each record is stamped
            // with nodeNumber and branchNumber and the page goes to the database, with or without
            // images as SaveImage says. signCnt counts only records from pages the database
            // accepted; date is yyyyMMdd from the first page. Any exception gives false.
            bool r = true;
            date = "";
            signCnt = 0;
            try
            {
                string extend = Path.GetExtension(fileName).ToUpper();

                if (saveFile)
                {
                    //转换格式并保存
                    if (extend == ".FSN")
                    {
                        string strreadStreamT = fileName + ".temp";
                        // FsnToFsn2 deletes its source, so the converted temp file is moved back
                        // to the original name. If conversion wrote no output, for example with no
                        // records, File.Move throws and the method returns false.
                        FsnToFsn2(fileName, strreadStreamT, nodeNumber, branchNumber);
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                        File.Move(strreadStreamT, fileName);
                    }

                    string s = Path.GetFileName(fileName);
                    // The directory part is what remains after cutting the file name off the end
                    // of the path, trailing separator included.
                    string filePath = fileName.Substring(0, fileName.Length - s.Length);

                    //将文件放入存储队列中
                    DateTime date1 = DateTime.Now;
                    int m = int.Parse(date1.ToString("mm"));

                    // At 14:37 the name is yyyyMMdd + "14" + "0" + "3" plus the extension, so
                    // every upload between 14:30 and 14:39 lands in the same file.
                    string strNewfileName = filePath + date1.ToString("yyyyMMddHH") + "0" + m / 10 + extend;
                    TwoInOneFile(fileName, strNewfileName);
                    // If TwoInOneFile renamed the upload, only the bucket file exists and is read
                    // below; if it appended, the upload still exists and only its own records are
                    // read.
                    if (!File.Exists(fileName))//没有同时段文件时, 原文件已改名为同时段文件
                        fileName = strNewfileName;
                    
                }

                //读取分类数据库的数据
                List<SignTypeL2> signList = new List<SignTypeL2>();
                int totalImages = 0, p, k, i;
                FileInfo finfo = new FileInfo(fileName);
                long fileLength = finfo.Length;
                // The first record count is estimated per format. FSN takes its count from
                // ReadFromFSNInPage, which allows for the image flag. KY1 divides by the
                // image-free record size, and the loop bound is corrected from the KY1 reader's
                // page count.
                if (extend == ".KY0")
                {
                    totalImages = (int)(fileLength - KY0head) / KY0size;
                }
                else if (extend == ".DAT")
                {
                    totalImages = (int)(fileLength - DAThead) / DATsize;
                }
                else if (extend == ".FSN")
                {
                    ReadFromFSNInPage(fileName, 1, 1, out p, out totalImages);
                }
                else if (extend == ".KY1")
                {
                    totalImages = (int)(fileLength - DAThead) / 1768;
                }
                if (totalImages > 0)
                {
                    int count = 0;
                    // k = ceil(total / 500), so 1234 records give 3 pages. For KY1, k is reset
                    // after each page to the page count taken from the header.
                    for (k = (totalImages + 499) / 500, i = 0; i < k; i++)
                    {
                        if (extend == ".KY0")
                            signList = ReadFromKY0InPage(fileName, i + 1, 500, out p, out count);
                        else if (extend == ".DAT")
                            signList = ReadFromDATInPage(fileName, i + 1, 500, out p, out count);
                        else if (extend == ".FSN")
                            signList = ReadFromFSNInPage(fileName, i + 1, 500, out p, out count);
                        else if (extend == ".KY1")
                        {
                            signList = ReadFromKY1InPage(fileName, i + 1, 500, out p, out count);
                            k = p;
                        }

                        // A null list from a reader makes Count throw, and the catch below turns
                        // that into false.
                        if (signList.Count > 0)
                        {
                            if (i == 0)
                            {
                                // The date comes from the first record; if it contains "1980", the
                                // second record is tried. If "1980" or "0000" is still there, the
                                // whole file is given up with false before any page is stored.
                                date = signList[0].Date.ToString("yyyyMMdd");
                                if (date.IndexOf("1980") != -1)        //老款机器 (时分秒)
                                    date = signList[1].Date.ToString("yyyyMMdd");
                                if (date.IndexOf("1980") != -1 || date.IndexOf("0000") != -1)
                                {
                                    r = false;
                                    break;
                                }
                            }

                            // Every record is given the caller's node and branch codes before
                            // storing, replacing whatever the file held.
                            for (int q = 0; q < signList.Count; q++)
                            {
                                signList[q].NodeCode = nodeNumber;
                                signList[q].BranchCode = branchNumber;
                            }

                            SignTypeL2[] signData = new SignTypeL2[signList.Count];
                            signList.CopyTo(signData);
                            bool isSave = true;
                            // A false result from the insert keeps that page out of signCnt, but
                            // later pages are still processed.
                            if (SaveImage)
                                isSave = dorrelia.TortaTra.Framework.KYBLL.ky_db_data.InsertSignDataToDb(signData);
                            else
                                isSave = dorrelia.TortaTra.Framework.KYBLL.ky_db_data.InsertSignDataToDbWithNoImg(signData);
                            if (isSave)
                            {
                                signCnt = signCnt + signList.Count;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                r = false;
            }

            return r;
        }

        public static bool Is512FSN(string filePath)
        {
            // Reads the first 512 bytes and compares the last eight of them with a fixed byte
            // pattern. A file shorter than 512 bytes leaves zeros there and gives false.
            using (FileStream bRead = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] sHead = new byte[512];
                bRead.Read(sHead, 0, sHead.Length);

                if (sHead[511] == 0xaa && sHead[510] == 0x55 && sHead[509] == 0x96 && sHead[508] == 0x69 && sHead[507] == 0xb8 && sHead[506] == 0x47 && sHead[505] == 0x55 && sHead[504] == 0xaa)
                {
                    return true;
                }
                return false;
            }
        }

        //判断是否为旧版16位FSN文件
        public static bool IsKyOldFSN(string filePath)
        {
            // Decides between 512-byte and 1644-byte records after a 32-byte header. First by
            // length: a length that fits only 512-byte records gives true, one that fits only
            // 1644-byte records gives false. For example a 5152-byte file leaves 5120 % 512 = 0
            // and 5120 % 1644 = 188, so true. When both or neither fit, the record is decoded and
            // the date test decides.
            using (FileStream bRead = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    FileInfo finfo = new FileInfo(filePath);
                    long fileLen = finfo.Length;
                    long len512 = (fileLen - 32) % 512;
                    long len2048 = (fileLen - 32) % 1644;
                    if (len512 == 0 && len2048 != 0)
                        return true;
                    else if (len512 != 0 && len2048 == 0)
                        return false;

                    // The three reads go into one buffer: the header, then record 0, then record
                    // 1, which is the one decoded.
                    byte[] buffer = new byte[512];
                    bRead.Read(buffer, 0, 32);
                    bRead.Read(buffer, 0, buffer.Length);
                    bRead.Read(buffer, 0, buffer.Length);
                    SignType oSign = UnPack_KyFSNData(buffer, "");

                    // Only success matters here: a date that parses as yyyyMMddHHmmss gives true,
                    // and any failure, short file included, gives false.
                    DateTime.ParseExact(oSign.Date, "yyyyMMddHHmmss", null);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        //判断文件是否是合格的FSN文件或者DAT文件
        public static bool IsRealFile(string fileName, string fileExtensions)
        {
            // Checks the header for the extension the caller passes, which is compared
            // case-sensitively. FSN and KY0 need a recognised FSN header; DAT needs version "1.0"
            // and a count above zero; KY1 needs the tag and a count above zero. A missing file or
            // any other extension gives false.
            bool isReal = false;

            if (!File.Exists(fileName))
                return false;

            if (fileExtensions == ".FSN" || fileExtensions == ".KY0")           //老版本FSN文件
            {
                using (FileStream streamRevData = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesFSNHeand = new byte[FSNhead];
                    streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);

                    // This unpack is outside any try, so an exception from it reaches the caller.
                    FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));
                    if (fsnHead.IsFsnFile)
                        isReal = true;
                }
            }
            else if (fileExtensions == ".DAT")
            {
                using (FileStream streamRevData = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesDataHead = new byte[12];
                    streamRevData.Read(bytesDataHead, 0, bytesDataHead.Length);

                    DataHead dataHead = new DataHead();
                    try
                    {
                        Encoding ec = Encoding.ASCII;
                        dataHead.fileVer = ec.GetString(bytesDataHead, 0, 3);
                        dataHead.HaveImg = ec.GetString(bytesDataHead, 3, 1);
                        dataHead.Count = int.Parse(ec.GetString(bytesDataHead, 4, 8));

                        // The DAT header is parsed here instead of through unPack_DataHead_L1, so
                        // bad count digits give false through the catch.
                        if (dataHead.fileVer == "1.0" && dataHead.Count > 0)
                            isReal = true;
                    }
                    catch (Exception)
                    {
                        isReal = false;
                    }
                }
            }
            else if (fileExtensions == ".KY1")
            {
                using (FileStream streamRevData = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesDataHead = new byte[12];
                    streamRevData.Read(bytesDataHead, 0, bytesDataHead.Length);

                    try
                    {
                        if (Encoding.ASCII.GetString(bytesDataHead, 0, 3) == "KY1")
                        {
                            long nDataEnd = long.Parse(Encoding.ASCII.GetString(bytesDataHead, 4, 8));
                            if (nDataEnd > 0)
                            {
                                isReal = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        isReal = false;
                    }
                }
            }
            return isReal;
        }

        //老版本FSN/DAT转带底图时间前后关联上的FSN
        public static bool FsnToFsn2(string sourceFsn, string desFsn, string nodeNumber, string branchNumber)
        {
            // Rewrites each source record into an FSNsize record through KYDataLayer1.FsnToFsn2,
            // appending them to desFsn; any existing desFsn is deleted first. The finally block
            // rewrites the output count and deletes the source in every case, even after an
            // exception. An exception from that finally block leaves the method despite the catch.
            bool success = true;
            if (File.Exists(desFsn))
                File.Delete(desFsn);

            try
            {
                using (FileStream readStream = new FileStream(sourceFsn, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesFSNHead = new byte[32];
                    // Source records are 1644 bytes, or 100 when the header has no image flag;
                    // output records are always 1644.
                    byte[] bytesSign = new byte[FSNsize];
                    readStream.Read(bytesFSNHead, 0, bytesFSNHead.Length);

                    FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHead));
                    if (fsnHead.IsFsnFile)
                    {
                        if (!fsnHead.HaveImg)
                            bytesSign = new byte[100];
                        for (int i = 0; i < fsnHead.Count; i++)
                        {
                            if (readStream.Read(bytesSign, 0, bytesSign.Length) <= 0)
                                break;
                            else
                            {
                                byte[] bytesSign2 = new byte[FSNsize];
                                KYDataLayer1.FsnToFsn2(bytesSign, nodeNumber, branchNumber, ref bytesSign2);

                                // The output file is created only when the first record is ready,
                                // and it gets the source's 32-byte header with the image flag set,
                                // as its records are FSNsize. A source with no records therefore
                                // leaves no output file.
                                if (!File.Exists(desFsn))
                                {
                                    bytesFSNHead[10] = 1;
                                    //兼容输入参数文件名是*.FSN还是*.DAT的情况
                                    using (FileStream writeStream = new FileStream(desFsn, FileMode.Create, FileAccess.Write))
                                    {
                                        writeStream.Write(bytesFSNHead, 0, bytesFSNHead.Length);
                                    }
                                }
                                using (FileStream writeStream = new FileStream(desFsn, FileMode.Append, FileAccess.Write))
                                {
                                    // The output file is reopened in append mode once for each
                                    // converted record.
                                    writeStream.Write(bytesSign2, 0, bytesSign2.Length);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                //将文件信息写入头中（2位0~7）
                if (File.Exists(desFsn))
                {
                    using (FileStream updateFileStream = new FileStream(desFsn, FileMode.Open, FileAccess.Write))
                    {
                        FileInfo finfo = new FileInfo(desFsn);
                        // Three converted records after the 32-byte header give a count of 3,
                        // written at offset 20.
                        long len = (finfo.Length - 32) / FSNsize;

                        byte[] count = BitConverter.GetBytes((uint)len);
                        updateFileStream.Seek(20, SeekOrigin.Begin);
                        updateFileStream.Write(count, 0, count.Length);
                        updateFileStream.Close();
                    }
                }

                File.Delete(sourceFsn);
            }

            return success;
        }

        #endregion

        #region 计算、获取硬件信息

        //从配钞文件中获取Mac，如果什么都没有，就返回101010/9000A 
        public static string GetMacByFile(string fileName, string tmpPath, out string strMachineNum, out string MachineModel, byte[] buffer = null)
        {
            // Finds a six-character prefix inside a record's MachineMac text and also sets
            // strMachineNum and MachineModel. The default prefix, model and number are returned
            // when nothing better turns up. With a buffer, its first bytes are written to a
            // temporary file under tmpPath and read back; without one, the file itself is read.
            // Records are scanned until a prefix other than the default appears. Exceptions are
            // logged and the values found so far are returned.
            string mac = "";
            string prefix = "101010";
            MachineModel = "9000A";
            strMachineNum = "BNK15/DEMO/9000A101010";

            string extend = Path.GetExtension(fileName).ToUpper();
            List<SignTypeL2> signList = new List<SignTypeL2>();
            try
            {
                if (extend == ".FSN")      //老版本FSN文件
                {
                    int p, count;
                    // Only the first FSNsize bytes of the buffer are copied, header included, so
                    // the temporary file holds a header plus part of a record.
                    if (buffer != null)
                    {
                        byte[] buffer1 = new byte[FSNsize];
                        Array.Copy(buffer, 0, buffer1, 0, FSNsize);
                        Write2File(tmpPath + "\\MacTmp.FSN", buffer1);
                        signList = ReadFromFSN(tmpPath + "\\MacTmp.FSN");
                    }
                    else
                        signList = ReadFromFSNInPage(fileName, 1, 10, out p, out count);
                }
                else if (extend == ".KY0")       //KY0
                {
                    int p, count;
                    if (buffer != null)
                    {
                        byte[] buffer1 = new byte[KY0size];
                        Array.Copy(buffer, 0, buffer1, 0, KY0size);
                        Write2File(tmpPath + "\\MacTmp.KY0", buffer1);
                        signList = ReadFromKY0(tmpPath + "\\MacTmp.KY0");
                    }
                    else
                        signList = ReadFromKY0InPage(fileName, 1, 10, out p, out count);
                }
                else if (extend == ".DAT")      //老版本DAT文件
                {
                    int p, count;
                    // In this branch the paged reader is used on the temporary copy and
                    // ReadFromDAT on the real file, the reverse of the other branches.
                    if (buffer != null)
                    {
                        byte[] buffer1 = new byte[DATsize];
                        Array.Copy(buffer, 0, buffer1, 0, DATsize);
                        Write2File(tmpPath + "\\MacTmp.DAT", buffer1);
                        signList = ReadFromDATInPage(tmpPath + "\\MacTmp.DAT", 1, 10, out p, out count);
                    }
                    else
                        signList = ReadFromDAT(fileName);
                    if (signList.Count > 0)
                    {
                        int i = 0;
                        do
                        {
                            strMachineNum = signList[i].MachineMac;
                            // DAT numbers longer than 17 characters take characters 11–16 as the
                            // prefix.
                            if (strMachineNum.Length > 17)
                                prefix = strMachineNum.Substring(11, 6);
                            i++;
                        } while (prefix == "101010" && i < signList.Count);
                    }
                }
                // If the record's model text appears in the number, the prefix is the six
                // characters after the model that follows the last slash: "BNK15/DEMO/9000A101010"
                // with model "9000A" gives nPos 11 and prefix "101010". Otherwise the character
                // just after the one following the last slash decides: a digit means a
                // five-character model and then the prefix, so "AB/C1234567890" gives model
                // "C1234" and prefix "567890"; a non-digit means the prefix starts right after the
                // slash.
                if (signList.Count > 0)
                {
                    int i = 0;
                    do
                    {
                        mac = signList[i].MachineMac;
                        strMachineNum = signList[i].MachineMac;
                        if (signList[i].MachineModel != null)
                        {
                            int nPos = strMachineNum.LastIndexOf("/") + 1;
                            if (signList[i].MachineModel != "" && strMachineNum.IndexOf(signList[i].MachineModel) != -1)
                            {
                                MachineModel = signList[i].MachineModel;
                                if (strMachineNum.Length >= nPos + signList[i].MachineModel.Length + 6)
                                    prefix = strMachineNum.Substring(nPos + signList[i].MachineModel.Length, 6);
                            }
                            else
                            {
                                if (strMachineNum.Length >= nPos + 1)
                                {
                                    int flag;
                                    if (!int.TryParse(strMachineNum.Substring(nPos + 1, 1), out flag))
                                    {
                                        if (strMachineNum.Length >= nPos + 6)
                                            prefix = strMachineNum.Substring(nPos, 6);
                                    }
                                    else
                                    {
                                        if (strMachineNum.Length >= nPos + 11)
                                        {
                                            MachineModel = strMachineNum.Substring(nPos, 5);
                                            prefix = strMachineNum.Substring(nPos + 5, 6);
                                        }
                                    }
                                }
                            }
                        }
                        i++;
                    } while (prefix == "101010" && i < signList.Count);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the text of the last MachineMac read, which is
                // empty if it fails before any record.
                MyLog.UnHandleException(mac, ex);  
            }

            return prefix;
        }

        //从FSN或DAT文件中获取数量（取文件头中计录的数量）
        public static int GetCounter(string fileName)
        {
            // Returns the count stored in the header, not one derived from the file length. The
            // extension test is case-sensitive; FSN and KY0 use the 32-byte FSN header, DAT the
            // 12-byte header, and any other extension gives 0. Errors opening or parsing the file
            // reach the caller.
            int iCount = 0;
            string extend = Path.GetExtension(fileName);
            if (extend == ".FSN" || extend == ".KY0")      //老版本FSN文件
            {
                using (FileStream streamRevData = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesFSNHeand = new byte[FSNhead];
                    streamRevData.Read(bytesFSNHeand, 0, bytesFSNHeand.Length);
                    FSNHead_L2 fsnHead = UnPack_FSNHead_L2(UnPack_FSNHead_L1(bytesFSNHeand));
                    iCount = (int)fsnHead.Count;
                }
            }
            else if (extend == ".DAT")
            {
                using (FileStream streamRevData = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytesDataHead = new byte[DAThead];
                    streamRevData.Read(bytesDataHead, 0, bytesDataHead.Length);
                    DataHead dataHead = unPack_DataHead_L1(bytesDataHead);
                    iCount = dataHead.Count;
                }
            }
            return iCount;
        }

        #endregion
    }
}
