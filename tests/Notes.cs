/*
 * Builds sample note files in a fresh temp folder. Table puts one row per serial into a DataTable,
 * and Fsn passes that table to ExportFSN.DataTableExportFSN. FsnWithoutImages rewrites the Fsn
 * output without its image parts, while Dat writes its own header and records byte by byte. Every
 * record carries Machine and the same 1536-byte Image, and record i is stamped 2*i seconds after
 * the given date.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using DataTypeSDK;

/// <summary>
/// Note files made the way the program makes them: FSN through ExportFSN.DataTableExportFSN, and
/// DAT, KY1 and the 16-bit layouts as raw bytes.
/// </summary>
public static class Notes
{
    /// <summary>
    /// Machine number put in each FSN row and, padded to 24 characters, in each DAT record.
    /// </summary>
    public const string Machine = "BNK15/DEMO/9000A123456";

    public static string TempDir()
    {
        // A new GUID folder on each call, so tests never share output files.
        string dir = Path.Combine(Path.GetTempPath(), "notes-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    //列 x 的第 (x % 32) 位为黑
    public static byte[] Image()
    {
        // 384 columns of 4 bytes each; for x = 33 the uint 1 << 1 = 2 is written at bytes
        // 132..135.
        byte[] image = new byte[1536];
        for (int x = 0; x < 384; x++)
            BitConverter.GetBytes(1u << (x % 32)).CopyTo(image, x * 4);
        return image;
    }

    public static DataTable Table(DateTime date, params string[] signs)
    {
        DataTable table = new DataTable();
        foreach (string column in new[] { "kDate", "kClassify", "kWrongNumber", "kCurrency", "kVersion", "kValue", "kSign", "kMachineNumber", "kImageType" })
            table.Columns.Add(column);
        table.Columns.Add("kImageSNo", typeof(byte[]));
        // The first row differs from the rest in kClassify and kWrongNumber; no signs gives a
        // table with columns but no rows.
        for (int i = 0; i < signs.Length; i++)
            table.Rows.Add(date.AddSeconds(2 * i).ToString("yyyy-MM-dd HH:mm:ss"), i == 0 ? "真币" : "假币", i == 0 ? "0000" : "1401-12", "CNY", "2015", "100", signs[i], Machine, "", Image());
        return table;
    }

    public static string Fsn(string dir, string name, DateTime date, params string[] signs)
    {
        string file = Path.Combine(dir, name);
        ExportFSN.DataTableExportFSN(Table(date, signs), file, 0, false, null);
        return file;
    }

    //无图像 FSN: 文件头图像标志为 0, 记录只有前 100 字节
    public static string FsnWithoutImages(string dir, string name, DateTime date, params string[] signs)
    {
        byte[] fsn = File.ReadAllBytes(Fsn(dir, name, date, signs));
        // For two signs this is 32 + 200 = 232 bytes, and record 1 is copied from offset 1676 to
        // offset 132.
        byte[] bare = new byte[32 + 100 * signs.Length];
        Array.Copy(fsn, bare, 32);
        bare[10] = 0;
        for (int i = 0; i < signs.Length; i++)
            Array.Copy(fsn, 32 + 1644 * i, bare, 32 + 100 * i, 100);
        File.WriteAllBytes(Path.Combine(dir, name), bare);
        return Path.Combine(dir, name);
    }

    //DAT: 12 字节头, 1632 字节记录 (见 KYDataLayer1)
    //每项 "冠字号[:业务类型[:错误码]]"
    public static string Dat(string dir, string name, DateTime date, params string[] signsAndBusiness)
    {
        MemoryStream ms = new MemoryStream();
        // For three records the header is the 12 characters 1.0100000003.
        ms.Write(Encoding.ASCII.GetBytes("1.01" + signsAndBusiness.Length.ToString("D8")), 0, 12);
        for (int i = 0; i < signsAndBusiness.Length; i++)
        {
            string[] parts = signsAndBusiness[i].Split(':');
            // The fields come to 75 characters when the serial fits in 12 and are then padded to
            // 96; a longer serial shifts every later field, and text past 96 characters is cut off
            // by the fixed write count.
            string fields = date.AddSeconds(2 * i).ToString("yyyyMMddHHmmss") + parts[0].PadRight(12) + "CNY" + "2005" + "0050" + "1" + (parts.Length > 2 ? parts[2] : "0000")
                + Machine.PadRight(24) + "0001".PadRight(8) + (parts.Length > 1 ? parts[1] : " ");
            ms.Write(Encoding.ASCII.GetBytes(fields.PadRight(96)), 0, 96);
            ms.Write(Image(), 0, 1536);
        }
        string file = Path.Combine(dir, name);
        File.WriteAllBytes(file, ms.ToArray());
        return file;
    }
}
