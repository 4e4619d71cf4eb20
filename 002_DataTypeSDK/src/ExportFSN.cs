/*
 * Writes banknote records into FSN files: a 32-byte header followed by fixed 1644-byte records,
 * with a record count stored at header offset 20. The records come from a DataTable, from
 * converted .dat files or from existing FSN files. Every writer appends records first and patches
 * the count from the final file length afterwards, so that patch must follow the last append.
 * Conversions can fan records out into several files named by the values the converter returns,
 * drop records whose serial sign has characters outside a fixed table, and delete the source file
 * afterwards. Further helpers split a file into size-limited pieces, widen each record into a
 * padded layout, and save each record's image as a JPEG to be zipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Windows.Forms;
using dorrelia.TortaTra.Framework.KYBLL;
using System.IO;
using ObneDor.TcpServer;
using System.Drawing;

namespace DataTypeSDK
{
    public class ExportFSN
    {
        /// <summary>
        /// Allowed characters for a non-USD serial sign; in the conversions a record is written
        /// only if every character of its Sign is found here.
        /// </summary>
        public static string SignTable = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789?_";
        /// <summary>
        /// Same table with '*' added, applied when the record's currency is "USD".
        /// </summary>
        public static string UsdSignTable = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789?*_";
        public static void DgvExportFSN(DataGridView dgv, string fileName)
        {
        }
        //导出选定当前数据表中的数据
        public static bool DataTableExportFSN(DataTable dataTable, string fileName, int page, bool thisPage, int[] selected)
        {
            // Header layout: four UInt16 values (8 bytes), six UInt16 label values (12 bytes), one
            // UInt32 (4 bytes) and four UInt16 values (8 bytes), 32 bytes in all. Each value is
            // written with BitConverter and so in the machine's byte order.
            UInt16[] Verion = new UInt16[] { 20, 10, 7, 26 };
            UInt16[] FSNIdentifier1 = new UInt16[] { 0x00, 0x01, 0x2e, 0x53, 0x4e, 0x6f }; //FileLabel
            UInt32 FSNIdentifier2;

            UInt16[] Rfu = new UInt16[] { 0, 1, 2, 3 };

            // Only page 0 creates or truncates the file and writes the header. Every other page
            // only appends records, so the pages of one export must be written in order starting
            // at 0, all with the same fileName.
            if (page == 0)
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    for (int n = 0; n < 4; n++)
                    {
                        byte[] b = BitConverter.GetBytes(Verion[n]);
                        fs.Write(b, 0, b.Length);
                    }
                    for (int n = 0; n < 6; n++)
                        fs.Write(BitConverter.GetBytes(FSNIdentifier1[n]), 0, 2);
                    // This UInt32 sits at byte offset 20 (8 + 12). It is only a placeholder,
                    // because the block after the loop overwrites it with the record count.
                    FSNIdentifier2 = 1;
                    fs.Write(BitConverter.GetBytes(FSNIdentifier2), 0, 4);
                    for (int n = 0; n < 4; n++)
                        fs.Write(BitConverter.GetBytes(Rfu[n]), 0, 2);
                }
            }
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                try
                {
                    // When thisPage is true, selected is read by row index and must have at least
                    // Rows.Count entries; a 0 skips the row. When thisPage is false, selected is
                    // never read and may be null.
                    if (thisPage && selected[i] == 0)
                    {
                        continue;
                    }
                    // Only rows whose kImageType is empty are exported. A DBNull value also gives
                    // "" from ToString, so it counts as empty.
                    if (dataTable.Rows[i]["kImageType"] == null || dataTable.Rows[i]["kImageType"].ToString() == "")
                    {
                        UInt16 Date1;
                        UInt16 Date2;
                        UInt16 BillType;
                        UInt16[] ActualFixed = new UInt16[3];
                        UInt16[] Currency = new UInt16[4];
                        UInt16 Version;
                        UInt16 FaceValue;
                        UInt16 SignLength;
                        UInt16[] Signs1 = new UInt16[12];
                        UInt16[] Reserved = new UInt16[24];
                        UInt16 AddSignLength = 0;
                        UInt16 Width = 32;
                        UInt16 Height = 32;
                        UInt16 IsPress = 0;
                        byte[] Data = new byte[1536];

                        // The date goes through a fixed "yyyy-MM-dd HH:mm:ss" string so that it
                        // can be split into year, month, day, hour, minute and second parts.
                        DateTime date = DateTime.Parse(dataTable.Rows[i]["kDate"].ToString());
                        string lsDate = date.ToString("yyyy-MM-dd HH:mm:ss");
                        string[] strs1 = lsDate.Split(' ');
                        string[] strs2 = strs1[0].Split('-');
                        string[] strs3 = strs1[1].Split(':');

                        // Packs the date into 16 bits: year minus 1980 in bits 9-15, month in bits
                        // 5-8 and day in bits 0-4. For example, year 2021, month 3, day 15 gives
                        // (41<<9)|(3<<5)|15 = 20992+96+15 = 21103.
                        Date1 = (UInt16)((int.Parse(strs2[0]) - 1980) << 9 | int.Parse(strs2[1]) << 5 | int.Parse(strs2[2]));
                        // Packs the time with the hour in bits 11-15, the minute in bits 5-10 and
                        // the seconds halved in bits 0-4. For example, 14:30:46 gives 28672|960|23
                        // = 29655, so odd seconds lose their last bit.
                        Date2 = (UInt16)((int.Parse(strs3[0]) << 11) | (int.Parse(strs3[1]) << 5) | int.Parse(strs3[2]) >> 1);

                        string tmpClassify = dataTable.Rows[i]["kClassify"].ToString();
                        // BillType is 1 only when kClassify equals this exact literal; every other
                        // value, including an empty one, gives 0.
                        if (tmpClassify == "真币")
                        {
                            BillType = 0x01;
                        }
                        else
                        {
                            BillType = 0x00;
                        }
                        string errorCode = dataTable.Rows[i]["kWrongNumber"].ToString();
                        // Empty and "0000" both mean no error codes. Otherwise the text is split
                        // on '-' into at most three slots; a fourth part throws, and the catch
                        // below skips the whole row.
                        if (errorCode != "" && errorCode != "0000")
                        {
                            string[] data = errorCode.Split('-');
                            for (int n = 0; n < data.Length; n++)
                            {
                                // A part is parsed as hex if it has an uppercase letter, or if it
                                // is four characters long and starts with "14". Otherwise it is
                                // read as decimal. So "14A0" becomes 0x14A0 = 5280, "1401" becomes
                                // 0x1401 = 5121, and "12" becomes 12.
                                if (System.Text.RegularExpressions.Regex.Matches(data[n], "[A-Z]").Count > 0 || (data[n].Length == 4 && data[n].Substring(0, 2) == "14"))
                                    ActualFixed[n] = UInt16.Parse(data[n], System.Globalization.NumberStyles.AllowHexSpecifier);
                                else
                                    ActualFixed[n] = UInt16.Parse(data[n]);
                            }
                        }
                        else
                        {
                            for (int n = 0; n < 3; n++)
                            {
                                ActualFixed[n] = 0;
                            }
                        }
                        // Each ASCII byte of the currency code is widened into one UInt16 slot,
                        // and unused slots stay 0. A code longer than four characters throws, and
                        // the row is skipped.
                        byte[] data1 = System.Text.Encoding.ASCII.GetBytes(dataTable.Rows[i]["kCurrency"].ToString());
                        for (int n = 0; n < data1.Length; n++)
                        {
                            Currency[n] = data1[n];
                        }
                        tmpClassify = dataTable.Rows[i]["kVersion"].ToString();
                        // Any kVersion other than the four listed strings is stored as 9999.
                        if (tmpClassify == "1990")
                        {
                            Version = 0;
                        }
                        else if (tmpClassify == "1999")
                        {
                            Version = 1;
                        }
                        else if (tmpClassify == "2005")
                        {
                            Version = 2;
                        }
                        else if (tmpClassify == "2015")
                        {
                            Version = 3;
                        }
                        else
                        {
                            Version = 9999;
                        }

                        // A kValue that is not an integer between 0 and 65535 throws, and the row
                        // is skipped.
                        FaceValue = UInt16.Parse(dataTable.Rows[i]["kValue"].ToString());
                        // The length counts the trimmed sign, while the bytes copied below come
                        // from the untrimmed text, which must fit in 12 slots.
                        SignLength = (UInt16)(dataTable.Rows[i]["kSign"].ToString().Trim().Length);

                        byte[] tmpData3 = System.Text.Encoding.ASCII.GetBytes(dataTable.Rows[i]["kSign"].ToString());
                        for (int j = 0; j < tmpData3.Length; j++)
                        {
                            Signs1[j] = tmpData3[j];
                        }

                        // The machine number's ASCII bytes fill the 24 Reserved slots, one byte
                        // per UInt16.
                        byte[] data2 = System.Text.Encoding.ASCII.GetBytes(dataTable.Rows[i]["kMachineNumber"].ToString());
                        for (int n = 0; n < data2.Length; n++)
                        {
                            Reserved[n] = data2[n];
                        }
                        // kImageSNo must hold a byte[] for this cast to succeed. The write below
                        // then takes its first 1536 bytes.
                        Data = (byte[])dataTable.Rows[i]["kImageSNo"];

                        // Record layout in bytes: 2+2+2, then 6 for the error codes, 8 for the
                        // currency, 2+2+2, then 24 for the sign, 48 for Reserved, then five 2-byte
                        // fields and 1536 image bytes. That totals 1644, the record size every
                        // count calculation in this class divides by.
                        using (FileStream fsWrite = new System.IO.FileStream(fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                        {
                            fsWrite.Write(BitConverter.GetBytes(Date1), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(Date2), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(BillType), 0, 2);
                            for (int j = 0; j < 3; j++)
                            {
                                fsWrite.Write(BitConverter.GetBytes(ActualFixed[j]), 0, 2);
                            }
                            for (int j = 0; j < 4; j++)
                                fsWrite.Write(BitConverter.GetBytes(Currency[j]), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(Version), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(FaceValue), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(SignLength), 0, 2);
                            for (int j = 0; j < 12; j++)
                            {
                                fsWrite.Write(BitConverter.GetBytes(Signs1[j]), 0, 2);
                            }
                            for (int j = 0; j < 24; j++)
                            {
                                fsWrite.Write(BitConverter.GetBytes(Reserved[j]), 0, 2);
                            }
                            fsWrite.Write(BitConverter.GetBytes(AddSignLength), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(SignLength), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(Width), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(Height), 0, 2);
                            fsWrite.Write(BitConverter.GetBytes(IsPress), 0, 2);
                            fsWrite.Write(Data, 0, 1536);
                        }
                    }
                }
                catch (Exception ex)
                {
                }

            }
            // Rewrites offset 20 with the number of whole records after the header. For example, a
            // 4964-byte file gives (4964-32)/1644 = 3.
            using (System.IO.FileStream fileWrite = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Write))
            {
                System.IO.FileInfo f = new System.IO.FileInfo(fileName);
                long s = (f.Length - 32) / 1644;
                byte[] tmpLength = BitConverter.GetBytes((uint)s);
                fileWrite.Seek(20, SeekOrigin.Begin);
                fileWrite.Write(tmpLength, 0, tmpLength.Length);
                fileWrite.Close();
            }
            System.IO.FileInfo fl = new System.IO.FileInfo(fileName);
            // 1676 is 32 + 1644, so the result is true only if the file holds at least one record,
            // counting records from earlier pages.
            if (fl.Length >= 1676)
            {
                return true;
            }
            return false;
        }
        //dat转FSN
        public static bool DatToFsn(string datFileName, string fsnFileName, string FsnBOC)
        {
            // Counts the records read and converted, including ones the sign check later drops. If
            // it stays 0, the method returns false.
            int flag = 0;
            bool result = true;
            // The directory part keeps its trailing separator, so the output names below can be
            // appended to it directly.
            string directoryPath = fsnFileName.Substring(0, fsnFileName.Length - Path.GetFileName(fsnFileName).Length);
            string fsnFileNameExceptExt = Path.GetFileNameWithoutExtension(fsnFileName);
            List<string> tmpFsnFiles = new List<string>();
            string tmpFileName = "";
            try
            {
                using (FileStream fs = new FileStream(datFileName, FileMode.Open, FileAccess.Read))
                {
                    // The .dat file has a 12-byte head, which supplies the record count, followed
                    // by 1632-byte records. Each record is turned into one 1644-byte FSN record.
                    byte[] br = new byte[12];
                    byte[] ms = new byte[1632];
                    fs.Read(br, 0, br.Length);
                    KYDataLayer1.DataHead dataHead = KYDataLayer1.unPack_DataHead_L1(br);
                    for (int j = 0; j < dataHead.Count; j++)
                    {
                        try
                        {
                            if (fs.Read(ms, 0, ms.Length) > 0)
                            {
                                byte[] nt = new byte[1644];
                                string denomination = "K";
                                string boc = "";
                                // The converter fills nt and returns denomination and boc through
                                // ref arguments. Those two values choose the output file for this
                                // record.
                                KYDataLayer1.SignTypeL2 signType = KYDataLayer1.DatToFsn(ms, FsnBOC, ref nt, ref denomination, ref boc);
                                // The output name is boc, source base name and denomination joined
                                // by '_'. For example, out\batch.FSN with boc "A1" and
                                // denomination "100" goes to out\A1_batch_100.FSN.
                                tmpFileName = string.Format("{0}{1}_{2}_{3}.FSN", directoryPath, boc, fsnFileNameExceptExt, denomination);
                                if (!tmpFsnFiles.Contains(tmpFileName))
                                {
                                    tmpFsnFiles.Add(tmpFileName);
                                }
                                // A header is written only when the file is new. A file left by an
                                // earlier run keeps its header and gets more records appended.
                                if (!File.Exists(tmpFileName))
                                {
                                    UInt16[] Verion = new UInt16[] { 20, 10, 7, 26 };
                                    UInt16[] FSNIdentifier1 = new UInt16[] { 0x00, 0x01, 0x2e, 0x53, 0x4e, 0x6f }; //FileLabel
                                    UInt32 FSNIdentifier2;

                                    UInt16[] Rfu = new UInt16[] { 0, 1, 2, 3 };
                                    using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write))
                                    {
                                        for (int m = 0; m < 4; m++)
                                        {
                                            byte[] b = BitConverter.GetBytes(Verion[m]);
                                            writeFS.Write(b, 0, b.Length);
                                        }
                                        for (int m = 0; m < 6; m++)
                                            writeFS.Write(BitConverter.GetBytes(FSNIdentifier1[m]), 0, 2);
                                        FSNIdentifier2 = 1;
                                        writeFS.Write(BitConverter.GetBytes(FSNIdentifier2), 0, 4);
                                        for (int m = 0; m < 4; m++)
                                            writeFS.Write(BitConverter.GetBytes(Rfu[m]), 0, 2);
                                    }
                                }
                                using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Append, FileAccess.Write))
                                {
                                    bool valueFlag = true;
                                    // Scans every character of the sign against the table chosen
                                    // by currency; one miss means the record is not appended. The
                                    // file, however, stays in tmpFsnFiles.
                                    for (int m = 0; m < signType.Sign.Length; m++)
                                    {
                                        if (signType.Currency=="USD")
                                        {
                                            if (UsdSignTable.IndexOf(signType.Sign[m]) == -1)
                                            {
                                                valueFlag = false;
                                            }
                                        }
                                        else if (SignTable.IndexOf(signType.Sign[m]) == -1)
                                        {
                                            valueFlag = false;
                                        }
                                    }
                                    if (valueFlag)
                                    {
                                        writeFS.Write(nt, 0, 1644);
                                    }
                                }
                                flag++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch(Exception ex)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-record catch, such as opening the .dat file or
                // reading its head, reach this point.
                result = false;
            }
            finally
            {
                // Each touched file gets its count patched from its final length. This has to run
                // after all appends, and it runs in finally so partial output still gets a count.
                foreach (string fileName in tmpFsnFiles)
                {
                    using (System.IO.FileStream fileWrite = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Write))
                    {
                        System.IO.FileInfo f = new System.IO.FileInfo(fileName);
                        long s = (f.Length - 32) / 1644;
                        byte[] tmpLength = BitConverter.GetBytes((uint)s);
                        fileWrite.Seek(20, SeekOrigin.Begin);
                        fileWrite.Write(tmpLength, 0, tmpLength.Length);
                        fileWrite.Close();
                    }
                }
                // The source .dat file is deleted in the finally block, so a failed conversion
                // still removes it.
                System.IO.File.Delete(datFileName);
            }
            if (flag==0)
            {
                result = false;
            }
            return result;
        }
        //FSN转FSN
        public static bool FsnToFsn(string sourceFsn, string desFsn,string FsnBoC,bool distinguishBusinessType)
        {
            // Reads a source FSN file, converts each record, and spreads the records over files
            // named by boc and denomination, placed next to desFsn. If the header does not mark an
            // FSN file, nothing is written, the result stays true, and the source is still deleted
            // in finally.
            bool result = true;
            string directoryPath = desFsn.Substring(0, desFsn.Length - Path.GetFileName(desFsn).Length);
            string fsnFileNameExceptExt = Path.GetFileNameWithoutExtension(desFsn);
            string tmpFileName = "";
            List<string> tmpFsnFiles = new List<string>();
            try
            {
                using (FileStream fs = new FileStream(sourceFsn, FileMode.Open, FileAccess.Read))
                {
                    byte[] br = new byte[32];
                    byte[] ms = new byte[1644];
                    fs.Read(br, 0, br.Length);
                    // The header is unpacked in two steps, and its count bounds the read loop
                    // below.
                    KYDataLayer1.FSNHead_L2 fsnHead = KYDataLayer1.UnPack_FSNHead_L2(KYDataLayer1.UnPack_FSNHead_L1(br));
                    if (fsnHead.IsFsnFile)
                    {
                        if (!fsnHead.HaveImg)
                        {
                            // Files without images carry 100-byte records. The converter still
                            // fills a full 1644-byte output record, so the output header gets the
                            // image flag.
                            ms = new byte[100];
                            br[10] = 1;
                        }
                        // Declared outside the loop and passed by ref, so each record's conversion
                        // sees the value left by the one before.
                        string denomination = "K";
                        for (int j = 0; j < fsnHead.Count; j++)
                        {
                            if (fs.Read(ms, 0, ms.Length) <= 0)
                            {
                                break;
                            }
                            byte[] nt = new byte[1644];
                            string boc = "";
                            KYDataLayer1.SignType signType = KYDataLayer1.FsnToFsn(ms,FsnBoC, ref nt, ref denomination, ref boc);

                            // With business types not separated, every record for one boc lands in
                            // a single "_K" file.
                            if (!distinguishBusinessType)
                            {
                                denomination = "K";
                            }
                            tmpFileName = string.Format("{0}{1}_{2}_{3}.FSN", directoryPath, boc, fsnFileNameExceptExt, denomination);

                            if (!tmpFsnFiles.Contains(tmpFileName))
                            {
                                tmpFsnFiles.Add(tmpFileName);
                            }
                            if (!File.Exists(tmpFileName))
                            {
                                // The output header is a copy of the source header, including byte
                                // 10 when it was set above. Its count field is fixed later.
                                using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write))
                                {
                                    writeFS.Write(br, 0, br.Length);
                                }
                            }
                            bool valueFlag = true;
                            // Stops at the first character missing from the table, and only
                            // valueFlag is consulted afterwards.
                            for (int m = 0; m < signType.Sign.Length; m++)
                            {
                                if (signType.Currency == "USD")
                                {
                                    if (UsdSignTable.IndexOf(signType.Sign[m]) != -1)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        valueFlag = false;
                                        break;
                                    }                                    
                                }
                                else if (SignTable.IndexOf(signType.Sign[m]) == -1)
                                {
                                    valueFlag = false;
                                    break;
                                }
                            }
                            // Records whose converted Date text contains "1980" are dropped even
                            // when the sign is valid.
                            if (!signType.Date.Contains("1980"))
                            {
                                if (valueFlag)
                                {
                                    using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Append, FileAccess.Write))
                                    {
                                        writeFS.Write(nt, 0, nt.Length);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                // Each file's count is patched from its length. A file that got no records stays
                // at exactly 32 bytes, and the check below deletes it.
                foreach (string fileName in tmpFsnFiles)
                {
                    if (File.Exists(fileName))
                    {
                        using (System.IO.FileStream fileWrite = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Write))
                        {
                            System.IO.FileInfo f = new System.IO.FileInfo(fileName);
                            long s = (f.Length - 32) / 1644;
                            byte[] tmpLength = BitConverter.GetBytes((uint)s);
                            fileWrite.Seek(20, SeekOrigin.Begin);
                            fileWrite.Write(tmpLength, 0, tmpLength.Length);
                            fileWrite.Close();
                        }
                        System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                        if (fi.Length == 32)
                        {
                            System.IO.File.Delete(fileName);
                        }
                    }
                }
                // The source is deleted in finally, whether the conversion succeeded, failed or
                // found no FSN header.
                System.IO.File.Delete(sourceFsn);
            }
            return result;
        }
        //FSN转FSN
        public static bool FsnToFsn2(string sourceFsn, string desFsn, bool distinguishBusinessType)
        {
            // Same filtering as FsnToFsn, but every kept record goes to desFsn itself, and the
            // source file is not deleted. If desFsn already exists, its header is kept and records
            // are appended after its existing ones.
            bool result = true;
            string directoryPath = desFsn.Substring(0, desFsn.Length - Path.GetFileName(desFsn).Length);
            string fsnFileNameExceptExt = Path.GetFileNameWithoutExtension(desFsn);
            string tmpFileName = "";
            List<string> tmpFsnFiles = new List<string>();
            try
            {
                using (FileStream fs = new FileStream(sourceFsn, FileMode.Open, FileAccess.Read))
                {
                    byte[] br = new byte[32];
                    byte[] ms = new byte[1644];
                    fs.Read(br, 0, br.Length);
                    KYDataLayer1.FSNHead_L2 fsnHead = KYDataLayer1.UnPack_FSNHead_L2(KYDataLayer1.UnPack_FSNHead_L1(br));
                    if (fsnHead.IsFsnFile)
                    {
                        if (!fsnHead.HaveImg)
                        {
                            ms = new byte[100];
                            br[10] = 1;
                        }
                        string denomination = "K";
                        for (int j = 0; j < fsnHead.Count; j++)
                        {
                            if (fs.Read(ms, 0, ms.Length) <= 0)
                            {
                                break;
                            }
                            byte[] nt = new byte[1644];
                            string boc = "";
                            // An empty string is passed where FsnToFsn passes the caller's boc
                            // value.
                            KYDataLayer1.SignType signType = KYDataLayer1.FsnToFsn(ms, "", ref nt, ref denomination, ref boc);

                            if (!distinguishBusinessType)
                            {
                                denomination = "K";
                            }
                            // Every record goes to desFsn, so tmpFsnFiles holds at most this one
                            // name.
                            tmpFileName = desFsn;

                            if (!tmpFsnFiles.Contains(tmpFileName))
                            {
                                tmpFsnFiles.Add(tmpFileName);
                            }
                            if (!File.Exists(tmpFileName))
                            {
                                using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write))
                                {
                                    writeFS.Write(br, 0, br.Length);
                                }
                            }
                            bool valueFlag = true;
                            for (int m = 0; m < signType.Sign.Length; m++)
                            {
                                if (signType.Currency == "USD")
                                {
                                    if (UsdSignTable.IndexOf(signType.Sign[m]) != -1)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        valueFlag = false;
                                        break;
                                    }
                                }
                                else if (SignTable.IndexOf(signType.Sign[m]) == -1)
                                {
                                    valueFlag = false;
                                    break;
                                }
                            }
                            if (!signType.Date.Contains("1980"))
                            {
                                if (valueFlag)
                                {
                                    using (FileStream writeFS = new FileStream(tmpFileName, FileMode.Append, FileAccess.Write))
                                    {
                                        writeFS.Write(nt, 0, nt.Length);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                foreach (string fileName in tmpFsnFiles)
                {
                    if (File.Exists(fileName))
                    {
                        using (System.IO.FileStream fileWrite = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Write))
                        {
                            System.IO.FileInfo f = new System.IO.FileInfo(fileName);
                            long s = (f.Length - 32) / 1644;
                            byte[] tmpLength = BitConverter.GetBytes((uint)s);
                            fileWrite.Seek(20, SeekOrigin.Begin);
                            fileWrite.Write(tmpLength, 0, tmpLength.Length);
                            fileWrite.Close();
                        }
                        System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                        if (fi.Length == 32)
                        {
                            System.IO.File.Delete(fileName);
                        }
                    }
                }
            }
            return result;
        }

        //FSN转FSN,按节点序号分
        public static bool FsnToFsn2(string sourceFsn, string desFsn, string nodeNumber, string branchNumber)
        {
            // Rewrites every record of the source through the converter with the given node and
            // branch numbers, with no sign or date filtering. The output goes to a fresh desFsn,
            // and the source is deleted afterwards.
            bool result = true;
            // Deleting first means the header written below comes from this source and the count
            // reflects only this run.
            if (File.Exists(desFsn))
            {
                File.Delete(desFsn);
            }
            try
            {
                using (FileStream fs = new FileStream(sourceFsn, FileMode.Open, FileAccess.Read))
                {
                    byte[] br = new byte[32];
                    byte[] ms = new byte[1644];
                    fs.Read(br, 0, br.Length);
                    KYDataLayer1.FSNHead_L2 fsnHead = KYDataLayer1.UnPack_FSNHead_L2(KYDataLayer1.UnPack_FSNHead_L1(br));

                    if (fsnHead.IsFsnFile)
                    {
                        if (!fsnHead.HaveImg)
                        {
                            ms = new byte[100];
                            br[10] = 1;
                        }

                        for (int j = 0; j < fsnHead.Count; j++)
                        {

                            if (fs.Read(ms, 0, ms.Length) <= 0)
                            {
                                break;
                            }
                            byte[] nt = new byte[1644];
                            // The converter fills nt from the source record, nodeNumber and
                            // branchNumber; its return value is not used.
                            KYDataLayer1.FsnToFsn2(ms, nodeNumber, branchNumber,ref nt);
                            if (!File.Exists(desFsn))
                            {
                                using (FileStream writeFS = new FileStream(desFsn, FileMode.Create, FileAccess.Write))
                                {
                                    writeFS.Write(br, 0, br.Length);
                                }
                            }
                            using (FileStream writeFS = new FileStream(desFsn, FileMode.Append, FileAccess.Write))
                            {
                                writeFS.Write(nt, 0, nt.Length);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                // The count is patched only if at least one record created desFsn.
                if (File.Exists(desFsn))
                {
                    using (System.IO.FileStream fileWrite = new System.IO.FileStream(desFsn, System.IO.FileMode.Open, System.IO.FileAccess.Write))
                    {
                        System.IO.FileInfo f = new System.IO.FileInfo(desFsn);
                        long s = (f.Length - 32) / 1644;
                        byte[] tmpLength = BitConverter.GetBytes((uint)s);
                        fileWrite.Seek(20, SeekOrigin.Begin);
                        fileWrite.Write(tmpLength, 0, tmpLength.Length);
                        fileWrite.Close();
                    }
                }
                System.IO.File.Delete(sourceFsn);
            }
            return result;
        }

        //FSN拆分成N个FSN
        public static void DecompositionFile(string fsnFile, int fileMaxRecord, out string[] fsnFiles)
        {
            // Splits a file into pieces of at most fileMaxRecord records each. A piece's name is
            // taken from the source name's four '_' parts, with its time stamp moved forward by
            // one more second per piece. The pieces are returned in fsnFiles, and the source is
            // then deleted.
            System.IO.FileInfo f = new System.IO.FileInfo(fsnFile);
            long s = (f.Length - 32) / 1644;//图像数据的数目
            // This is a ceiling division: 2500 records with a maximum of 1000 give (2500+999)/1000
            // = 3 pieces. A fileMaxRecord of 0 throws DivideByZeroException.
            int fileCount = (int)(s + fileMaxRecord - 1) / fileMaxRecord;
            fsnFiles = new string[fileCount];
            string[] tmpFileNameStrs = System.IO.Path.GetFileNameWithoutExtension(fsnFile).Split("_".ToCharArray());
            string dateTimeString = "";
            string branch = ""; //网点：4位机构代码
            string sequence = ""; //序列：长度为 6 位
            string units = ""; //单位：长度为 1 位
            string directoryPath = fsnFile.Substring(0, fsnFile.Length - Path.GetFileName(fsnFile).Length);
            DateTime tmpDateTime = DateTime.Now;
            byte[] br;//文件头文件
            byte[] images;//图像数据(1644)
            long tmpSize;
            // If the base name does not split into exactly four parts, nothing is written,
            // fsnFiles keeps fileCount null entries, and the source is kept.
            if (tmpFileNameStrs.Length == 4)
            {
                units = tmpFileNameStrs[0];
                dateTimeString = tmpFileNameStrs[1];
                branch = tmpFileNameStrs[2];
                sequence = tmpFileNameStrs[3];
                try
                {
                    // If the second part is not a "yyyyMMddHHmmss" stamp, the current time is used
                    // as the base instead.
                    tmpDateTime = DateTime.ParseExact(dateTimeString, "yyyyMMddHHmmss", null);
                }
                catch (Exception ex)
                {

                }
                for (int i = 0; i < fileCount; i++)
                {
                    // Piece i gets the base time plus i+1 seconds. A stamp ending in :00 therefore
                    // yields pieces stamped :01, :02, :03, which keeps the names distinct.
                    DateTime ptmpDateTime = tmpDateTime.AddSeconds(i + 1);
                    dateTimeString = ptmpDateTime.ToString("yyyyMMddHHmmss");
                    fsnFiles[i] = string.Format("{0}{1}_{2}_{3}_{4}.FSN", directoryPath, units, dateTimeString, branch, sequence);
                    using (System.IO.FileStream fileRead = new System.IO.FileStream(fsnFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        br = new byte[32];
                        fileRead.Read(br, 0, br.Length);
                        images = new byte[1644];
                        // The offset is taken from Current after the 32 header bytes have been
                        // read. For example, i=2 with a maximum of 1000 starts reading at 32 +
                        // 2*1000*1644 = 3288032.
                        int tmpLocation = i * fileMaxRecord * 1644;
                        fileRead.Seek(tmpLocation, System.IO.SeekOrigin.Current);
                        using (System.IO.FileStream fileWrite = new System.IO.FileStream(fsnFiles[i], System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        {
                            fileWrite.Write(br, 0, br.Length);
                            // Copies at most fileMaxRecord records and no more than remain. With
                            // 2500 records the third piece copies min(1000, 2500-2000) = 500.
                            for (int j = 0; j < fileMaxRecord && j < s - i * fileMaxRecord; j++)
                            {
                                fileRead.Read(images, 0, images.Length);
                                fileWrite.Write(images, 0, images.Length);
                            }
                        }
                        // The header was copied from the source with the source's count, so it is
                        // replaced with this piece's own count.
                        using (System.IO.FileStream fileWrite = new System.IO.FileStream(fsnFiles[i], System.IO.FileMode.Open, System.IO.FileAccess.Write))
                        {
                            f = new System.IO.FileInfo(fsnFiles[i]);
                            tmpSize = (f.Length - 32) / 1644;
                            byte[] tmpLength = BitConverter.GetBytes((uint)tmpSize);
                            fileWrite.Seek(20, SeekOrigin.Begin);
                            fileWrite.Write(tmpLength, 0, tmpLength.Length);
                            fileWrite.Close();

                        }


                    }

                }
                System.IO.File.Delete(fsnFile);
            }

        }
        //fsn转防伪格式
        public static void FsnToZXfsn(string sourceFsn, string desFsn)
        {
            // Copies the header unchanged and rewrites each 1644-byte record into 1688 bytes by
            // replacing its two bytes at offsets 98-99 with 46 zero bytes. The record count is not
            // touched, and the source is deleted only if the whole copy succeeded.
            try
            {
                if (File.Exists(desFsn))
                {
                    File.Delete(desFsn);
                }
                using (FileStream fs = new FileStream(sourceFsn, FileMode.Open, FileAccess.Read))
                {
                    byte[] br = new byte[32];
                    byte[] ms = new byte[1644];
                    fs.Read(br, 0, br.Length);

                    KYDataLayer1.FSNHead_L2 fsnHead = KYDataLayer1.UnPack_FSNHead_L2(KYDataLayer1.UnPack_FSNHead_L1(br));
                    // CreateNew would throw if desFsn still existed, which the delete above
                    // prevents.
                    FileStream fileWrite = new System.IO.FileStream(desFsn, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
                    fileWrite.Write(br, 0, br.Length);
                    byte[] mn = new byte[46];
                    for (int j = 0; j < fsnHead.Count; j++)
                    {

                        // The output record is bytes 0-97, then 46 zeros, then bytes 100-1643
                        // (1544 bytes), giving 98+46+1544 = 1688. In the layout DataTableExportFSN
                        // writes, offset 98 holds the 2-byte AddSignLength field.
                        fs.Read(ms, 0, ms.Length);
                        fileWrite.Write(ms, 0, 98);
                        fileWrite.Write(mn, 0, mn.Length);
                        fileWrite.Write(ms, 100, ms.Length - 100);

                    }
                    fileWrite.Close();
                    fs.Close();
                }
                File.Delete(sourceFsn);
            }
            catch (Exception ex)
            {
                // Any failure ends the method silently, and the message is only kept in a local
                // variable. If the failure comes before the delete, the source file remains.
                string curErrmsg = ex.Message;
            }
        }

        //从FSN文件中提取图片，并且压缩

        /// <summary>
        /// 从FSN文件中提取图片，并且压缩
        /// </summary>
        /// <param name="soueceFsn"></param>
        /// <returns></returns>
        public static bool PictureExtractionAndZip(string soueceFsn)
        {
            bool result = true;
            // Returns false without touching anything when the source file does not exist.
            if (!System.IO.File.Exists(soueceFsn))
            {
                return false;
            }
            try
            {
                // Images go into a "ZIP" subfolder beside the source. An existing folder is
                // emptied first, so the archive contains only this run's images.
                string picturePath = System.IO.Path.GetDirectoryName(soueceFsn) + "\\ZIP";
                if (!Directory.Exists(picturePath))
                {
                    Directory.CreateDirectory(picturePath);
                }
                else
                {
                    string[] files = Directory.GetFiles(picturePath);
                    foreach (string f in files)
                    {
                        File.Delete(f);
                    }
                }
            
                List<KYDataLayer1.SignTypeL2> tmp = KYCommon.ReadFromFSN(soueceFsn);
                if (tmp.Count > 0)
                {
                    for (int i = 0; i < tmp.Count; i++)
                    {
                        // Each record's image data becomes a 384 by 32 grayscale bitmap, which is
                        // disposed after it is saved.
                        Bitmap bmpGray = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData(tmp[i].imageData), 384, 32);
                        // Names are zero-padded to three digits, so record 5 becomes 005.jpg,
                        // while record 1234 gives 1234.jpg.
                        string nFileName = string.Format("{0}\\{1:D3}.jpg", picturePath, i);
                        SaveBmpToJpg(bmpGray, nFileName);
                        bmpGray.Dispose();
                    }
                    ZipClass zip = new ZipClass();
                    string zipFileName = string.Format("{0}\\{1}.ZIP", System.IO.Path.GetDirectoryName(soueceFsn), System.IO.Path.GetFileNameWithoutExtension(soueceFsn));
                    // The archive is written beside the source under the same base name with a
                    // .ZIP extension, and its result is the method's result. An FSN with no
                    // records returns false and creates no archive.
                    result = zip.Zip(picturePath, zipFileName);
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        //bmp转jpg
        public static bool SaveBmpToJpg(Bitmap bmp, string fileName)
        {
            // Saves the bitmap as a JPEG at quality 10 on the 0-100 scale. Returns false if no
            // JPEG encoder is found or saving throws, and leaves disposing the bitmap to the
            // caller.
            try
            {
                System.Drawing.Image nImg = bmp;
                //创建编码器图像格式类
                System.Drawing.Imaging.ImageCodecInfo jpegencoder = null;
                //得到所有编解码器
                System.Drawing.Imaging.ImageCodecInfo[] Encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                //遍历从中找到程序即将使用的编解码格式
                foreach (System.Drawing.Imaging.ImageCodecInfo ImageCodecInfo in Encoders)
                    if (ImageCodecInfo.FormatDescription.ToLower() == "jpeg")
                        jpegencoder = ImageCodecInfo;
                // The loop keeps the last encoder whose lowercased description is "jpeg", so null
                // here means no such encoder was installed.
                if (jpegencoder != null)
                {
                    System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;
                    System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(encoder, (long)10);
                    encoderParams.Param[0] = encoderParam;
                    // FileMode.Create overwrites any existing file with the same name.
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                        nImg.Save(fs, jpegencoder, encoderParams);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
