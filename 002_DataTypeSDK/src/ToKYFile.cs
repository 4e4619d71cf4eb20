/*
 * Converts a banknote record file into comma-separated text, saves each record's image as a JPEG,
 * and returns the kept records rewritten to point at those images. ToKY reads .FSN, .DAT or .KY0
 * files, matching the extension after upper-casing it. It filters records on date and machine
 * field through GetCharValue, appends one line per kept record to kyFileName in UTF-8, and passes
 * each image to writeJpg. Each returned record has ImageType "Path" and imageData holding "Local,"
 * plus its picture path, so later code receives paths instead of image bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dorrelia.TortaTra.Framework.KYBLL;
using ObneDor.TcpServer;

namespace DataTypeSDK
{
    class ToKYFile
    {
        const string CharTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public static List<KYDataLayer1.SignTypeL2> ToKY(string sourceFileName, string kyFileName, string picPath, int picIndex)
        {
            int i = picIndex;
            string tmpFolder = DateTime.Now.ToString("yyyyMMdd"), tmpFolder2 = DateTime.Now.ToString("HH") + "0000";
            string extension = Path.GetExtension(sourceFileName).ToUpper();
            List<KYDataLayer1.SignTypeL2> list = new List<KYDataLayer1.SignTypeL2>();
            List<KYDataLayer1.SignTypeL2> list2 = new List<KYDataLayer1.SignTypeL2>();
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
            else
            {
                // An unsupported extension returns the empty list before anything is written, so
                // no output file is created.
                return list;
            }
            string str = "";
            DateTime now = DateTime.Now;
            foreach (KYDataLayer1.SignTypeL2 type in list)
            {
                // Drops records whose date formats as 00010101 and those whose six characters of
                // MachineMac from index 11 are not all digits or uppercase letters. A MachineMac
                // shorter than 17 characters throws out of ToKY.
                if ((((type.Date.ToString("yyyyMMdd") != "00010101") && (type.Date.ToString("yyyyMMdd") != "19800000")) && (GetCharValue(type.MachineMac.Substring(11, 6)) == 6)))
                {
                    str = str + type.Date.ToString("yyyyMMddHHmmss") + ",";
                    str = str + type.Sign + ",";
                    str = str + type.Version + ",";
                    str = str + type.Currency + ",";
                    str = str + type.Value + ",";
                    str = str + type.True + ",";
                    str = str + type.MachineType + ",";
                    str = str + type.MachineMac + ",";
                    str = str + type.UserNum + ",";
                    str = str + type.NodeCode + ",";
                    str = str + type.BranchCode + ",";
                    str = str + type.ErrorCode + ",";
                    str = str + type.Reserve + ",";
                    // The original image type is kept for writeJpg before the record's field is
                    // overwritten with "Path".
                    string imageType = type.ImageType;
                    type.ImageType = "Path";
                    str += "Path,";
                    str = str + type.BusinessType + ",";
                    // Folders follow the record's own date and hour, e.g. a record at 14:37 goes
                    // under <record date>\140000.
                    tmpFolder = type.Date.ToString("yyyyMMdd");
                    tmpFolder2 = type.Date.ToString("HH") + "0000";
                    // The counter is zero-padded to eight digits. For example, index 7 gives
                    // "00000007".
                    var picfilename = string.Format("{0}\\{1}\\{2}\\{3}_{4}_{5:D8}.jpg", picPath, tmpFolder, tmpFolder2,
                        type.MachineMac.Substring(11), tmpFolder, ++i);
                    if (writeJpg(imageType, picfilename, type.imageData))
                    {
                        str = str + picfilename + Environment.NewLine;
                    }
                    else
                    {
                        str += Environment.NewLine;
                    }
                    // imageData is replaced even when writeJpg returned false, so a returned
                    // record can name a picture path that was not written.
                    var tmpMsg = string.Format("{0},{1}", "Local", picfilename);
                    type.imageData = Encoding.ASCII.GetBytes(tmpMsg);
                    // Pending output is written in batches once it passes 4096 characters,
                    // appended in UTF-8.
                    if (str.Length > 0x1000)
                    {
                        using (StreamWriter sw = new StreamWriter(kyFileName, true, System.Text.Encoding.UTF8))
                        {
                            sw.Write(str);
                        }
                        str = "";
                    }
                    // Only records that passed the filter are returned, in source order.
                    list2.Add(type);
                }
            }
            using (StreamWriter sw = new StreamWriter(kyFileName, true, System.Text.Encoding.UTF8))
            {
                sw.Write(str);
            }
            // Prints the elapsed conversion time in seconds to the console.
            TimeSpan span = (TimeSpan)(DateTime.Now - now);
            Console.Write("\t" + span.TotalSeconds + Environment.NewLine);
            return list2;
        }
        public static bool writeJpg(string imageType, string picFileName, byte[] buf)
        {
            try
            {
                string directoryName = picFileName.Substring(0, picFileName.Length - Path.GetFileName(picFileName).Length);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                // A null or empty type is treated as grayscale data and converted to a 384 × 32
                // bitmap.
                if ((imageType == null) || (imageType == "BMP") || (imageType == ""))
                {
                    int width = 0x180;
                    int height = 0x20;
                    System.Drawing.Bitmap image = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData(buf), width, height);

                    using (FileStream fs = new FileStream(picFileName, FileMode.Create))
                        image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Dispose();
                }
                else if (imageType == "JPG")
                {
                    // JPG data is decoded and re-encoded as JPEG rather than copied, so bytes that
                    // cannot be decoded fail here and return false.
                    MemoryStream stream = new MemoryStream(buf);
                    System.Drawing.Image image2 = System.Drawing.Image.FromStream(stream);
                    using (FileStream fs = new FileStream(picFileName, FileMode.Create))
                        image2.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image2.Dispose();
                    stream.Dispose();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Counts the characters of str that appear in CharTable, so the check of 6 on a
        /// six-character slice in ToKY accepts only digits and uppercase letters.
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
