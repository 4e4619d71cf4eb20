/*
 * Converts a banknote record file into an ASCII text file with "|!"-delimited fields, and writes
 * each record's image as a JPEG. ToAbc picks a reader from the source extension (.FSN, .DAT or
 * .KY0, matched case-sensitively). It keeps records that have a real date and a well-formed
 * machine field and encodes their fields as codes. It saves each image through writeJpg under a
 * folder tree named by date and half-hour, and appends the lines to abcFileName in batches.
 * GetCharValue supplies the machine-field check by counting the characters found in CharTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dorrelia.TortaTra.Framework.KYBLL;
using ObneDor.TcpServer;
using System.Drawing.Imaging;

namespace DataTypeSDK
{
    public class ToABC
    {
        /// <summary>
        /// Only digits and uppercase A–Z; lowercase letters are not in the table.
        /// </summary>
        const string CharTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Appends to abcFileName rather than overwriting it. Returns true whenever the reader
        /// returned any records, even if none passed the filter or no image was written.
        /// </summary>
        public static bool ToAbc(string sourceFileName, string abcFileName, string picPath, int picIndex, string Mac, string  MachineModel)
        {
            bool Result = false;
            // Picture counter, incremented before use for each kept record, so the first image
            // gets picIndex + 1. Its final value is not returned to the caller.
            int itemp = picIndex;
            // The picture folders come from the time of conversion, not from each record's date.
            DateTime dt = DateTime.Now;
            string tmpFolder = dt.ToString("yyyyMMdd");
            // Minutes are floored to 0 or 30 and zero-padded to 3 digits. For example, 14:45 gives
            // "1403000".
            string tmpFolder2 = string.Format("{0}{1:D3}00", dt.ToString("HH"), (int.Parse(dt.ToString("mm"))/30)*30);
            string extension = Path.GetExtension(sourceFileName);
            List<KYDataLayer1.SignTypeL2> list = new List<KYDataLayer1.SignTypeL2>();
            if (extension == ".FSN")
            {
                list = KYCommon.ReadFromFSN(sourceFileName);
            }
            else if (extension == ".DAT")
            {
                list = KYCommon.ReadFromDAT(sourceFileName);
            }
            else if (extension == ".KY0")
            {
                list = KYCommon.ReadFromKY0(sourceFileName);
            }
            string str = "";
            foreach (KYDataLayer1.SignTypeL2 type in list)
            {
                // Skips records whose date formats as 00010101, the DateTime default. Also skips
                // records whose six machine characters from index 11 are not all digits or
                // uppercase letters. A MachineMac shorter than 17 characters makes Substring
                // throw, and that exception is not caught here.
                if (((type.Date.ToString("yyyyMMdd") != "00010101") && (type.Date.ToString("yyyyMMdd") != "19800000")) && (GetCharValue(type.MachineMac.Substring(11, 6)) == 6))
                {
                    str = str + type.Date.ToString("yyyyMMdd") + "|!";
                    str = str + type.Date.ToString("HHmmss") + "|!";
                    str = str + type.Currency + "|!";
                    // The version field is a code only for CNY: 1990 gives 0, 1999 gives 1, 2005
                    // gives 2, and any other version gives 3. Every other currency writes 0.
                    if (type.Currency == "CNY")
                    {
                        if (type.Version == "1990")
                        {
                            str = str + "0|!";
                        }
                        else if (type.Version == "1999")
                        {
                            str = str + "1|!";
                        }
                        else if (type.Version == "2005")
                        {
                            str = str + "2|!";
                        }
                        else
                        {
                            str = str + "3|!";
                        }
                    }
                    else
                    {
                        str = str + "0|!";
                    }
                    // Pads the value to three digits by right-aligning it with spaces and turning
                    // the spaces into zeros, e.g. 50 becomes " 50" and then "050". Values with
                    // four or more digits are written in full.
                    str = str + string.Format("{0,3}", type.Value).Replace(" ", "0") + "|!";
                    if (type.Value == 0)
                    {
                        str = str + "00|!";
                    }
                    else
                    {
                        str = str + "80|!";
                    }
                    // The serial is trimmed and each '?' in it becomes '_'. On write, ASCII
                    // encoding turns any non-ASCII character into '?'.
                    str = str + type.Sign.Trim().Replace(@"?", "_") + "|!";
                    string imageType = "";
                    // Image-source code: 1 for grayscale data from .FSN or .DAT, 2 for JPEG bytes
                    // from .KY0. imageType tells writeJpg how to handle the bytes.
                    if ((extension == ".FSN") || (extension == ".DAT"))
                    {
                        str = str + "1|!";
                        imageType = "BMP";
                    }
                    else if (extension == ".KY0")
                    {
                        str = str + "2|!";
                        imageType = "JPG";
                    }
                    else
                    {
                        str = str + "0|!";
                    }

                    str = str + "RALRINEX-" + MachineModel + "0000" + Mac + "|!";
                    str = str + "0|!";
                    str = str + "|!";
                    str = str + "|!";
                    // The three business-type strings map to codes 1, 2 and 3 in this order;
                    // anything else gives 0.
                    if (type.BusinessType == "取款")
                    {
                        str = str + "1|!";
                    }
                    else if (type.BusinessType == "存款")
                    {
                        str = str + "2|!";
                    }
                    else if (type.BusinessType == "自助设备加钞")
                    {
                        str = str + "3|!";
                    }
                    else
                    {
                        str = str + "0|!";
                    }
                    str = str + "0|!";
                    str = str + "|!";
                    // With picIndex 0, the first kept record's image goes to
                    // picPath\<date>\<half-hour
                    // folder>\RALRINEX-<model>0000<Mac>_<date>_00000001.jpg.
                    var picfilename = string.Format("{0}\\{1}\\{2}\\RALRINEX-{3}0000{4}_{5}_{6:D8}.jpg", picPath, tmpFolder, tmpFolder2,
                        MachineModel, Mac, tmpFolder, ++itemp);
                    // If the image cannot be written, the line still ends, with an empty picture
                    // field.
                    if (writeJpg(imageType, picfilename, type.imageData))
                    {
                        str = str + picfilename + "\n";
                    }
                    else
                    {
                        str = str + "\n";
                    }
                    // Flushes once the pending text passes 4096 characters, appending in ASCII, so
                    // the string does not grow to the size of the whole file.
                    if (str.Length > 0x1000)
                    {
                        using (StreamWriter writer = new StreamWriter(abcFileName, true, Encoding.ASCII))
                        {
                            writer.Write(str);
                        }
                        str = "";
                    }
                }
            }

            // Runs even when nothing is pending, so it creates an empty abcFileName when no record
            // was kept.
            using (StreamWriter writer = new StreamWriter(abcFileName, true, Encoding.ASCII))
            {
                writer.Write(str);
            }
            if (list.Count > 0)
                Result = true;
            return Result;
        }
        public static bool writeJpg(string imageType, string picFileName, byte[] buf)
        {
            try
            {
                // Cuts the file name off the path, keeping the trailing separator, so the folder
                // tree can be created when it is missing.
                string directoryName = picFileName.Substring(0, picFileName.Length - Path.GetFileName(picFileName).Length);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                if (imageType == "BMP")
                {
                   // BMP data is converted to a 384 × 32 grayscale bitmap and then saved as JPEG.
                   int width = 0x180;
                   int height = 0x20;
                   System.Drawing.Bitmap image = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData(buf), width, height);

                    using (FileStream fs = new FileStream(picFileName, FileMode.Create))
                        image.Save(fs, ImageFormat.Jpeg);
                    image.Dispose();
                }
                else
                {
                    // Any type other than BMP or JPG, including an empty type, returns false
                    // without writing anything.
                    if (imageType != "JPG")
                    {
                        return false;
                    }
                    // JPG data is written byte for byte, without decoding.
                    using (FileStream fs = new FileStream(picFileName, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(buf, 0, buf.Length);
                        fs.Close();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Counts the characters of str that appear in CharTable. For example, "00A1B2" gives 6 and
        /// passes the check of 6 in ToAbc, while "00a1b2" gives 4.
        /// </summary>
        private static int GetCharValue(string str)
        {
            int num = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (-1 != CharTable.IndexOf(str[i]))
                {
                    num++;
                }
            }
            return num;
        }
    }
}
