/*
 * Static converters between raw note-record bytes and SignType or SignTypeL2 objects, plus header
 * parsers and image rasterisers. DAT records are read as ASCII, while FSN, KY0 and 16-bit records
 * share UnPackFields, which reads little-endian-style words through BitConverter in the machine's
 * byte order. DatToFsn and the FsnToFsn methods fill a caller-owned buffer nt, which must hold at
 * least 1644 bytes, and DatToFsn and FsnToFsn also return denomination and bank code through ref.
 * ToImageData and ToImageData16 produce one grey byte per pixel, and ToGrayBitmap turns that into
 * a Bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace dorrelia.TortaTra.Framework.KYBLL
{
    /// <summary>
    /// 钞票记录的解包、打包与图像转换
    /// FSN 记录 1644 字节: 100 字节字段 (日期 2, 时间 2, 真伪 2, 错误码 3x2, 币种 4x2, 版别 2, 面值 2,
    /// 冠字号长度 2, 冠字号 12x2, 机具编号 24x2, 预留 2 - 非 0 时为业务类型字母), 8 字节图像头
    /// (字符数, 宽, 高, 压缩), 1536 字节图像 (12 字符 x 32 列 x 32 位); 无图像文件只有前 100 字节。
    /// KY0 记录 2156 字节: 同样的 108 字节和 2048 字节 JPG。
    /// DAT 文件头 12 字节 ASCII: "1.0", 图像标志, 8 位记录数; 记录 1632 字节, 96 字节 ASCII 字段:
    /// 日期 0(14 yyyyMMddHHmmss), 冠字号 14(12), 币种 26(3), 版别 29(4), 面值 33(4), 真伪 37(1 '1' 真币),
    /// 错误码 38(4), 机具编号 42(24), 操作员 66(8), 业务类型 74(1), 预留 75(21), 然后 1536 字节图像。
    /// 16 位旧版记录 512 字节: FSN 的 100 字节字段, 384 字节图像 (12 字符 x 16 列 x 16 位), 28 字节预留;
    /// 512 字节文件头的前 32 字节同 FSN 文件头。
    /// </summary>
    public class KYDataLayer1
    {
        /// <summary>
        /// UnPack_FSNHead_L2 compares each of the four header start words with these values.
        /// </summary>
        private static readonly ushort[] FsnStart = { 20, 10, 7, 26 };
        /// <summary>
        /// A version word is an index into this array: 0 reads as "1990" and 3 as "2015".
        /// Out-of-range words read as "", and unknown text is written back as 9999.
        /// </summary>
        private static readonly string[] Versions = { "1990", "1999", "2005", "2015" };

        /// <summary>
        /// Parsed 12-byte DAT file header.
        /// </summary>
        public class DataHead
        {
            public string fileVer;
            public string HaveImg;
            public int Count;
        }

        /// <summary>
        /// Raw words of the 32-byte FSN header: start words at 0, string words at 8, a 32-bit
        /// counter at 20, end words at 24.
        /// </summary>
        public class FSNHead_L1
        {
            public ushort[] HeadStart = new ushort[4];
            public ushort[] HeadString = new ushort[6];
            public uint Counter;
            public ushort[] HeadEnd = new ushort[4];
        }

        /// <summary>
        /// The FSN header interpreted from FSNHead_L1.
        /// </summary>
        public class FSNHead_L2
        {
            public bool IsFsnFile;
            public bool HaveImg;
            public uint Count;
        }

        /// <summary>
        /// 文件中读出的记录, 日期为 yyyyMMddHHmmss 文本
        /// </summary>
        public class SignType
        {
            public string Date = "", Sign = "", Version = "", Currency = "", True = "", MachineType = "", MachineMac = "", MachineModel = "";
            public string UserNum = "", NodeCode = "", BranchCode = "", ErrorCode = "", Reserve = "", ImageType = "", BusinessType = "";
            public int Value;
            public byte[] imageData;
        }

        /// <summary>
        /// unPack_SignType_L2 copies only the SignType fields into this type; the extra fields keep
        /// their defaults ("" or 0).
        /// </summary>
        public class SignTypeL2
        {
            public DateTime Date;
            public string Sign = "", Version = "", Currency = "", True = "", MachineType = "", MachineMac = "", MachineModel = "";
            public string UserNum = "", NodeCode = "", BranchCode = "", ErrorCode = "", Reserve = "", ImageType = "", BusinessType = "";
            public int Value;
            public byte[] imageData;
            public string BatchNum = "", AreaCode = "", Company = "", MachineKindCode = "", IP = "", WorkMode = "", Color = "", TranCode = "", CashBox = "", ATMCode = "";
            public int Slope, NoteExitNum;
        }

        public static DataHead unPack_DataHead_L1(byte[] data)
        {
            DataHead head = new DataHead();
            head.fileVer = Encoding.ASCII.GetString(data, 0, 3);
            head.HaveImg = Encoding.ASCII.GetString(data, 3, 1);
            // int.Parse throws if the 8-byte count field is not a number.
            head.Count = int.Parse(Encoding.ASCII.GetString(data, 4, 8));
            return head;
        }

        public static FSNHead_L1 UnPack_FSNHead_L1(byte[] data)
        {
            FSNHead_L1 head = new FSNHead_L1();
            for (int i = 0; i < 4; i++)
            {
                head.HeadStart[i] = BitConverter.ToUInt16(data, i * 2);
                head.HeadEnd[i] = BitConverter.ToUInt16(data, 24 + i * 2);
            }
            for (int i = 0; i < 6; i++)
                head.HeadString[i] = BitConverter.ToUInt16(data, 8 + i * 2);
            head.Counter = BitConverter.ToUInt32(data, 20);
            return head;
        }

        public static FSNHead_L2 UnPack_FSNHead_L2(FSNHead_L1 head)
        {
            FSNHead_L2 head2 = new FSNHead_L2();
            // A file counts as FSN only if HeadString words 2 to 5 hold the fixed marker and every
            // start word matches FsnStart.
            head2.IsFsnFile = head.HeadString[2] == 0x2E && head.HeadString[3] == 'S' && head.HeadString[4] == 'N' && head.HeadString[5] == 'o';
            for (int i = 0; i < 4; i++)
                head2.IsFsnFile &= head.HeadStart[i] == FsnStart[i];
            // The file has images only when HeadString word 1 equals 1.
            head2.HaveImg = head.HeadString[1] == 1;
            head2.Count = head.Counter;
            return head2;
        }

        //DAT 记录
        public static SignType unPack_SignType_L1(byte[] data)
        {
            SignType sign = new SignType();
            sign.Date = Ascii(data, 0, 14);
            sign.Sign = Ascii(data, 14, 12);
            sign.Currency = Ascii(data, 26, 3);
            sign.Version = Ascii(data, 29, 4);
            // For example "0100" parses to 100; text that is not a number throws.
            sign.Value = int.Parse(Ascii(data, 33, 4));
            // Only the byte '1' means genuine; any other byte, including a space, becomes
            // counterfeit.
            sign.True = data[37] == '1' ? "真币" : "假币";
            sign.ErrorCode = Ascii(data, 38, 4);
            sign.MachineMac = Ascii(data, 42, 24);
            sign.UserNum = Ascii(data, 66, 8);
            sign.BusinessType = Ascii(data, 74, 1);
            sign.Reserve = Ascii(data, 75, 21);
            sign.imageData = new byte[1536];
            Array.Copy(data, 96, sign.imageData, 0, 1536);
            return sign;
        }

        public static SignTypeL2 unPack_SignType_L2(SignType sign)
        {
            SignTypeL2 sign2 = new SignTypeL2();
            // If the text does not parse, Date stays DateTime.MinValue.
            DateTime.TryParseExact(sign.Date, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out sign2.Date);
            sign2.Sign = sign.Sign;
            sign2.Version = sign.Version;
            sign2.Currency = sign.Currency;
            sign2.Value = sign.Value;
            sign2.True = sign.True;
            sign2.MachineType = sign.MachineType;
            sign2.MachineMac = sign.MachineMac;
            sign2.MachineModel = sign.MachineModel;
            sign2.UserNum = sign.UserNum;
            sign2.NodeCode = sign.NodeCode;
            sign2.BranchCode = sign.BranchCode;
            sign2.ErrorCode = sign.ErrorCode;
            sign2.Reserve = sign.Reserve;
            sign2.ImageType = sign.ImageType;
            sign2.BusinessType = sign.BusinessType;
            // The image array is shared with the source record, not duplicated.
            sign2.imageData = sign.imageData;
            return sign2;
        }

        //FSN (format "") 或 KY0 (format "JPG") 记录
        public static SignType UnPack_FSNData(byte[] data, string format)
        {
            SignType sign = UnPackFields(data);
            sign.ImageType = format;
            // KY0 records carry 2048 image bytes and FSN records 1536. A record shorter than 108 +
            // size, such as a 100-byte record with no image, leaves imageData all zero.
            int size = format == "JPG" ? 2048 : 1536;
            sign.imageData = new byte[size];
            if (data.Length >= 108 + size)
                Array.Copy(data, 108, sign.imageData, 0, size);
            return sign;
        }

        //16 位旧版 512 字节记录
        public static SignType UnPack_KyFSNData(byte[] data, string format)
        {
            SignType sign = UnPackFields(data);
            sign.ImageType = format;
            sign.imageData = new byte[384];
            // The data must hold at least 484 bytes, or Array.Copy throws.
            Array.Copy(data, 100, sign.imageData, 0, 384);
            return sign;
        }

        private static SignType UnPackFields(byte[] data)
        {
            SignType sign = new SignType();
            // Date and time are packed in DOS style. For the time word 29642: 29642 >> 11 = 14
            // hours, (29642 >> 5) & 0x3F = 30 minutes, (29642 & 0x1F) * 2 = 20 seconds.
            int date = BitConverter.ToUInt16(data, 0), time = BitConverter.ToUInt16(data, 2);
            sign.Date = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", (date >> 9) + 1980, (date >> 5) & 0x0F, date & 0x1F,
                time >> 11, (time >> 5) & 0x3F, (time & 0x1F) * 2);
            sign.True = BitConverter.ToUInt16(data, 4) == 1 ? "真币" : "假币";
            string[] errors = new string[3];
            int n = 0;
            for (int i = 0; i < 3; i++)
            {
                ushort code = BitConverter.ToUInt16(data, 6 + i * 2);
                // Zero codes are skipped. A code with high byte 0x14, such as 0x1403, is shown as
                // hex "1403"; others are shown in decimal, so 12 gives "12". The kept codes are
                // joined with '-', and none at all gives "0000".
                if (code != 0)
                    errors[n++] = (code >> 8) == 0x14 ? code.ToString("X4") : code.ToString();
            }
            sign.ErrorCode = n == 0 ? "0000" : string.Join("-", errors, 0, n);
            sign.Currency = Words(data, 12, 4);
            int version = BitConverter.ToUInt16(data, 20);
            sign.Version = version < Versions.Length ? Versions[version] : "";
            sign.Value = BitConverter.ToUInt16(data, 22);
            // The length word is capped at 12, and Words also stops at the first zero word.
            sign.Sign = Words(data, 26, Math.Min((int)BitConverter.ToUInt16(data, 24), 12));
            sign.MachineMac = Words(data, 50, 24);
            ushort business = BitConverter.ToUInt16(data, 98);
            // A non-zero reserved word is read as one character and becomes the business type.
            sign.BusinessType = business == 0 ? "" : ((char)business).ToString();
            return sign;
        }

        //DAT 记录转 FSN 记录
        public static SignTypeL2 DatToFsn(byte[] data, string FsnBOC, ref byte[] nt, ref string denomination, ref string boc)
        {
            SignType sign = unPack_SignType_L1(data);
            ushort[] words = new ushort[50];
            DateTime date;
            if (DateTime.TryParseExact(sign.Date, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out date))
            {
                // This is the inverse of UnPackFields. Seconds are halved, so 14:30:21 packs to
                // time word 29642 and reads back as 14:30:20. If the date fails to parse, words 0
                // and 1 stay 0.
                words[0] = (ushort)((date.Year - 1980) << 9 | date.Month << 5 | date.Day);
                words[1] = (ushort)(date.Hour << 11 | date.Minute << 5 | date.Second >> 1);
            }
            words[2] = (ushort)(sign.True == "真币" ? 1 : 0);
            //错误码按 '-' 分成至多三段; 含大写字母或以 "14" 开头的四位段为十六进制 (同 ExportFSN)
            string[] errors = sign.ErrorCode.Split('-');
            for (int i = 0; i < errors.Length && i < 3; i++)
                ushort.TryParse(errors[i], Regex.IsMatch(errors[i], "[A-Z]") || (errors[i].Length == 4 && errors[i].StartsWith("14"))
                    ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.None, null, out words[3 + i]);
            PutWords(words, 6, sign.Currency, 4);
            int version = Array.IndexOf(Versions, sign.Version);
            // Version text that is not in Versions is written as 9999, which UnPackFields reads
            // back as "".
            words[10] = (ushort)(version < 0 ? 9999 : version);
            words[11] = (ushort)sign.Value;
            // The length word takes the full text length, while PutWords writes at most 12
            // characters.
            words[12] = (ushort)sign.Sign.Length;
            PutWords(words, 13, sign.Sign, 12);
            PutWords(words, 25, sign.MachineMac, 24);
            PutWords(words, 49, sign.BusinessType, 1);
            // These 50 words fill the first 100 bytes of nt.
            Buffer.BlockCopy(words, 0, nt, 0, 100);
            ImageHeader(nt, sign.Sign.Length);
            Array.Copy(sign.imageData, 0, nt, 108, 1536);
            boc = FsnBOC;
            // A record with no business type gets "K".
            denomination = sign.BusinessType == "" ? "K" : sign.BusinessType;
            return unPack_SignType_L2(sign);
        }

        //FSN 记录复制为 1644 字节 FSN 记录
        public static SignType FsnToFsn(byte[] data, string FsnBOC, ref byte[] nt, ref string denomination, ref string boc)
        {
            SignType sign = UnPack_FSNData(data, "");
            // The raw record is copied as-is. A record shorter than 108 bytes also gets an image
            // header, so nt is still a complete record.
            CopyRecord(data, nt, sign.Sign.Length);
            boc = FsnBOC;
            denomination = sign.BusinessType == "" ? "K" : sign.BusinessType;
            return sign;
        }

        //写入支行号和网点号: 机具编号改为 "支行/网点/机具"
        public static void FsnToFsn2(byte[] data, string nodeNumber, string branchNumber, ref byte[] nt)
        {
            SignType sign = UnPack_FSNData(data, "");
            CopyRecord(data, nt, sign.Sign.Length);
            // Only the text after the last '/' is kept, so a previous prefix is replaced:
            // "x/y/M01" becomes "branch/node/M01".
            string machine = sign.MachineMac.Substring(sign.MachineMac.LastIndexOf('/') + 1);
            ushort[] words = new ushort[24];
            PutWords(words, 0, branchNumber + "/" + nodeNumber + "/" + machine, 24);
            // These 48 bytes cover the 24-word machine-number field at byte 50. Text longer than
            // 24 characters is cut, and unused words are zero.
            Buffer.BlockCopy(words, 0, nt, 50, 48);
        }

        //1536 字节图像 (每列 32 位, 位 0 在上) 转 384x32 灰度
        public static byte[] ToImageData(byte[] data)
        {
            byte[] pixels = new byte[384 * 32];
            for (int x = 0; x < 384; x++)
            {
                // Each 4 bytes form one 32-pixel column, so 384 columns use 1536 bytes. A set bit
                // y is drawn black (0) at row y and a clear bit white (255); columns past the end
                // of the data stay white.
                uint column = x * 4 + 4 <= data.Length ? BitConverter.ToUInt32(data, x * 4) : 0;
                for (int y = 0; y < 32; y++)
                    pixels[y * 384 + x] = (byte)((column >> y & 1) == 1 ? 0 : 255);
            }
            return pixels;
        }

        //16 位图像 (每字符 16 列, 每列 16 位) 按冠字号长度均匀排在 240x22 灰度上
        public static byte[] ToImageData16(byte[] data, int signLength)
        {
            byte[] pixels = new byte[240 * 22];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = 255;
            // Character cells are spread across 240 pixels. With 10 characters each cell is 24
            // pixels wide, and the 16-pixel glyph starts (24 - 16) / 2 = 4 pixels into it; rows
            // are shifted down by 3, so a glyph fills rows 3 to 18 of 22.
            int chars = Math.Max(1, Math.Min(signLength, 12));
            int cell = 240 / chars;
            for (int c = 0; c < chars; c++)
            {
                for (int col = 0; col < 16; col++)
                {
                    int offset = (c * 16 + col) * 2;
                    ushort column = offset + 2 <= data.Length ? BitConverter.ToUInt16(data, offset) : (ushort)0;
                    for (int y = 0; y < 16; y++)
                        if ((column >> y & 1) == 1)
                            pixels[(y + 3) * 240 + c * cell + (cell - 16) / 2 + col] = 0;
                }
            }
            return pixels;
        }

        public static Bitmap ToGrayBitmap(byte[] data, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // The row buffer is Stride long, so padding bytes at the end of each row stay zero.
            // Each grey byte is copied into all three colour channels.
            byte[] row = new byte[bits.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = data[y * width + x];
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        private static void CopyRecord(byte[] data, byte[] nt, int signLength)
        {
            // Copies as many bytes as both arrays can hold.
            Array.Copy(data, nt, Math.Min(data.Length, nt.Length));
            if (data.Length < 108)
                ImageHeader(nt, signLength);
        }

        private static void ImageHeader(byte[] nt, int signLength)
        {
            ushort[] head = { (ushort)signLength, 32, 32, 0 };
            // The header goes at byte 100, straight after the 100 field bytes.
            Buffer.BlockCopy(head, 0, nt, 100, 8);
        }

        private static string Ascii(byte[] data, int index, int count)
        {
            // NUL padding is removed before trimming, so an all-NUL field gives "".
            return Encoding.ASCII.GetString(data, index, count).Replace("\0", "").Trim();
        }

        private static string Words(byte[] data, int index, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                ushort c = BitConverter.ToUInt16(data, index + i * 2);
                // The first zero word ends the text, so count is only a maximum.
                if (c == 0)
                    break;
                sb.Append((char)c);
            }
            return sb.ToString();
        }

        private static void PutWords(ushort[] words, int index, string text, int count)
        {
            // Text longer than count is cut; words past the end of the text keep their previous
            // values.
            for (int i = 0; i < text.Length && i < count; i++)
                words[index + i] = text[i];
        }
    }
}
