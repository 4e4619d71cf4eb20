/*
 * Checks KYCommon's readers, validators, pagers, appenders, mergers, converter and database
 * storage on note files. FSN and DAT files come from the Notes helpers, while the KY0, KY1, 16-bit
 * and 512-byte variants are assembled byte by byte from FSN records or by Ky1. The paging readers
 * return the requested page and report the page count and record count through out parameters.
 * Each test works in its own temp folder, and StoredFileReachesTheDatabase also needs the database
 * used by DatabaseTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dorrelia.TortaTra.Framework.KYBLL;
using ObneDor.TcpServer;
using Xunit;
using static dorrelia.TortaTra.Framework.KYBLL.KYDataLayer1;

public class NoteFileTests
{
    /// <summary>
    /// The fixed time includes seconds, so the FSN date is checked down to the second.
    /// </summary>
    static readonly DateTime Day = new DateTime(2026, 3, 15, 14, 30, 46);

    [Fact]
    public void FsnWrittenByExportFsnIsReadBackWithItsFieldsAndImage()
    {
        // The second serial ends in '?', and the reader is expected to give it the other True text
        // and error code 1401-12.
        string file = Notes.Fsn(Notes.TempDir(), "a.FSN", Day, "AB12345678", "CD1234567?");
        List<SignTypeL2> notes = KYCommon.ReadFromFSN(file);
        Assert.Equal(2, notes.Count);
        Assert.Equal(new DateTime(2026, 3, 15, 14, 30, 46), notes[0].Date);
        Assert.Equal(new[] { "AB12345678", "CD1234567?" }, notes.Select(n => n.Sign));
        Assert.Equal(new[] { "真币", "假币" }, notes.Select(n => n.True));
        Assert.Equal(new[] { "0000", "1401-12" }, notes.Select(n => n.ErrorCode));
        Assert.All(notes, n => Assert.Equal(("CNY", "2015", 100, Notes.Machine, ""), (n.Currency, n.Version, n.Value, n.MachineMac, n.ImageType)));
        Assert.Equal(Notes.Image(), notes[1].imageData);
        // ToImageData expands the stored image into 384-byte pixel rows, so row r, column c sits
        // at r × 384 + c.
        byte[] pixels = ToImageData(notes[0].imageData);
        Assert.Equal(0, pixels[5 * 384 + 37]);
        Assert.Equal(255, pixels[6 * 384 + 37]);
        Assert.Equal(2, KYCommon.GetCounter(file));
        Assert.True(KYCommon.IsRealFile(file, ".FSN"));
    }

    [Fact]
    public void FilesAreReadByPage()
    {
        string dir = Notes.TempDir();
        string fsn = Notes.Fsn(dir, "a.FSN", Day, "AA00000001", "AA00000002", "AA00000003");
        int pages, count;
        // Three records split into pages of two give 2 pages, and page 2 holds only the third
        // record.
        List<SignTypeL2> page = KYCommon.ReadFromFSNInPage(fsn, 2, 2, out pages, out count);
        Assert.Equal((2, 3), (pages, count));
        Assert.Equal("AA00000003", page.Single().Sign);
        // The same paging holds for an FSN without image data.
        string bare = Notes.FsnWithoutImages(dir, "bare.FSN", Day, "BB00000001", "BB00000002", "BB00000003");
        Assert.Equal("BB00000003", KYCommon.ReadFromFSNInPage(bare, 2, 2, out pages, out count).Single().Sign);
        Assert.Equal((2, 3), (pages, count));

        string dat = Notes.Dat(dir, "a.DAT", Day, "DD00000001", "DD00000002", "DD00000003");
        Assert.Equal(3, KYCommon.ReadFromDAT(dat).Count);
        page = KYCommon.ReadFromDATInPage(dat, 1, 2, out pages, out count);
        Assert.Equal(new[] { "DD00000001", "DD00000002" }, page.Select(n => n.Sign));
        // Besides the paging counts, the test checks the value 50 and the True text that the DAT
        // reader produces for these records.
        Assert.Equal((2, 3, 50, "真币"), (pages, count, page[0].Value, page[0].True));
        Assert.Equal(3, KYCommon.GetCounter(dat));
        Assert.True(KYCommon.IsRealFile(dat, ".DAT"));

        byte[] fsnBytes = File.ReadAllBytes(fsn);
        // Each KY0 record is 2156 bytes: the first 108 bytes of an FSN record, then a 2048-byte
        // image area that starts with "JPG" and the record index.
        byte[] ky0 = new byte[32 + 2156 * 2];
        Array.Copy(fsnBytes, ky0, 32);
        for (int i = 0; i < 2; i++)
        {
            Array.Copy(fsnBytes, 32 + 1644 * i, ky0, 32 + 2156 * i, 108);
            Encoding.ASCII.GetBytes("JPG" + i).CopyTo(ky0, 32 + 2156 * i + 108);
        }
        File.WriteAllBytes(Path.Combine(dir, "a.KY0"), ky0);
        List<SignTypeL2> ky0Notes = KYCommon.ReadFromKY0(Path.Combine(dir, "a.KY0"));
        // The reader reports ImageType "JPG" and returns the full 2048-byte image area.
        Assert.Equal(("AA00000002", "JPG", 2048), (ky0Notes[1].Sign, ky0Notes[1].ImageType, ky0Notes[1].imageData.Length));
        Assert.Equal("JPG1", Encoding.ASCII.GetString(KYCommon.ReadFromKY0InPage(Path.Combine(dir, "a.KY0"), 2, 1, out pages, out count)[0].imageData, 0, 4));
        // An imageless FSN renamed to .KY0 still pages correctly, so the KY0 reader accepts that
        // layout too.
        File.Move(Notes.FsnWithoutImages(dir, "bare0.FSN", Day, "CC00000001", "CC00000002", "CC00000003"), Path.Combine(dir, "bare.KY0"));
        Assert.Equal("CC00000003", KYCommon.ReadFromKY0InPage(Path.Combine(dir, "bare.KY0"), 2, 2, out pages, out count).Single().Sign);
        Assert.Equal((2, 3), (pages, count));
    }

    //KY1: 头 "KY1" + 图像标志 ('0' 记录 1768 字节, '1' 带 JPG 记录 2280 字节) + 8 位记录数
    static string Ky1(string file, char images, params string[] signs)
    {
        // The header is exactly 12 bytes: 3 for "KY1", 1 image flag and 8 count digits.
        MemoryStream ms = new MemoryStream();
        ms.Write(Encoding.ASCII.GetBytes("KY1" + images + signs.Length.ToString("D8")), 0, 12);
        foreach (string sign in signs)
        {
            byte[] record = new byte[images == '1' ? 2280 : 1768];
            void Put(int offset, string text) { Encoding.ASCII.GetBytes(text).CopyTo(record, offset); }
            // Fields are ASCII at fixed offsets; the value "000100" at offset 53 reads as 100.
            Put(0, "0001"); Put(8, "20260315143046"); Put(46, "CNY"); Put(49, "2015"); Put(53, "000100"); Put(59, sign);
            // The twelve IP digits at offset 157 are read back as four dotted groups, 127.0.0.1.
            Put(131, Notes.Machine); Put(155, "ZX"); Put(157, "127000000001"); Put(179, "GMCK");
            record[41] = 1;
            // These two flag bytes, with the codes at 155 and 179, are what the reader turns into
            // the text fields checked in Ky1RecordsAreDecodedByOffset.
            record[176] = 2;
            ms.Write(record, 0, record.Length);
        }
        File.WriteAllBytes(file, ms.ToArray());
        return file;
    }

    [Fact]
    public void Ky1RecordsAreDecodedByOffset()
    {
        string file = Ky1(Path.Combine(Notes.TempDir(), "a.KY1"), '0', "KY00000000", "KY00000001");
        SignTypeL2 note = KYCommon.ReadFromKY1(file)[1];
        Assert.Equal(("KY00000001", "真币", 100, "中型清分机", "127.0.0.1", "流通", "柜面存款"), (note.Sign, note.True, note.Value, note.MachineType, note.IP, note.WorkMode, note.BusinessType));
        int pages, count;
        Assert.Equal("KY00000000", KYCommon.ReadFromKY1InPage(file, 1, 1, out pages, out count).Single().Sign);
        Assert.Equal((2, 2), (pages, count));
        Assert.True(KYCommon.IsRealFile(file, ".KY1"));
    }

    [Fact]
    public void BadHeadersAreRefused()
    {
        string dir = Notes.TempDir();
        string bad = Path.Combine(dir, "bad.FSN");
        // A file with a zeroed header and one record of zeros is rejected; readers return null and
        // set both counts to 0.
        File.WriteAllBytes(bad, new byte[32 + 1644]);
        Assert.False(KYCommon.IsRealFile(bad, ".FSN"));
        Assert.Null(KYCommon.ReadFromFSN(bad));
        int pages, count;
        Assert.Null(KYCommon.ReadFromFSNInPage(bad, 1, 10, out pages, out count));
        Assert.Equal((0, 0), (pages, count));
        File.WriteAllText(Path.Combine(dir, "bad.DAT"), "2.000000001");
        Assert.False(KYCommon.IsRealFile(Path.Combine(dir, "bad.DAT"), ".DAT"));
        // A KY1 header whose count isn't eight digits is rejected.
        File.WriteAllText(Path.Combine(dir, "bad.KY1"), "KY10abcdefgh");
        Assert.False(KYCommon.IsRealFile(Path.Combine(dir, "bad.KY1"), ".KY1"));
        Assert.Null(KYCommon.ReadFromKY1(bad));
        Assert.False(KYCommon.IsRealFile(Path.Combine(dir, "none.FSN"), ".FSN"));
    }

    [Fact]
    public void SixteenBitFilesAreRecognisedAndRead()
    {
        string dir = Notes.TempDir();
        byte[] fsn = File.ReadAllBytes(Notes.Fsn(dir, "a.FSN", Day, "EE00000001", "EE00000002"));
        // The old layout keeps the 32-byte FSN header and uses 512-byte records, each holding the
        // first 100 bytes of an FSN record.
        byte[] old = new byte[32 + 512 * 2];
        Array.Copy(fsn, old, 32);
        byte[] with512 = new byte[512 + 512 * 2];
        Array.Copy(fsn, with512, 32);
        // The 512 layout has a 512-byte header carrying this marker at bytes 504–511; the old
        // layout lacks it, so Is512FSN is false for it.
        new byte[] { 0xaa, 0x55, 0x47, 0xb8, 0x69, 0x96, 0x55, 0xaa }.CopyTo(with512, 504);
        for (int i = 0; i < 2; i++)
        {
            Array.Copy(fsn, 32 + 1644 * i, old, 32 + 512 * i, 100);
            Array.Copy(fsn, 32 + 1644 * i, with512, 512 + 512 * i, 100);
        }
        File.WriteAllBytes(Path.Combine(dir, "old.FSN"), old);
        File.WriteAllBytes(Path.Combine(dir, "512.FSN"), with512);
        Assert.True(KYCommon.IsKyOldFSN(Path.Combine(dir, "old.FSN")));
        Assert.False(KYCommon.IsKyOldFSN(Path.Combine(dir, "a.FSN")));
        Assert.True(KYCommon.Is512FSN(Path.Combine(dir, "512.FSN")));
        Assert.False(KYCommon.Is512FSN(Path.Combine(dir, "old.FSN")));
        int pages, count;
        SignTypeL2 note = KYCommon.ReadFromOld16FSNInPage(Path.Combine(dir, "old.FSN"), 2, 1, out pages, out count).Single();
        Assert.Equal(("EE00000002", "16BMP", 2), (note.Sign, note.ImageType, count));
        Assert.Equal("EE00000001", KYCommon.ReadFrom512FSNInPage(Path.Combine(dir, "512.FSN"), 1, 1, out pages, out count).Single().Sign);
        // For a 10-character serial, ToImageData16 returns 240 × 22 = 5280 bytes.
        Assert.Equal(240 * 22, ToImageData16(note.imageData, note.Sign.Length).Length);
    }

    [Fact]
    public void MachinePrefixAndModelComeFromTheFile()
    {
        string dir = Notes.TempDir();
        string strMachineNum, model;
        // FSN and DAT files yield machine prefix 123456, with the machine number and model 9000A
        // passed through out parameters; the absent TXT path yields 101010.
        Assert.Equal("123456", KYCommon.GetMacByFile(Notes.Fsn(dir, "a.FSN", Day, "AB00000001"), dir, out strMachineNum, out model));
        Assert.Equal((Notes.Machine, "9000A"), (strMachineNum, model));
        Assert.Equal("123456", KYCommon.GetMacByFile(Notes.Dat(dir, "a.DAT", Day, "AB00000001"), dir, out strMachineNum, out model));
        Assert.Equal("101010", KYCommon.GetMacByFile(Path.Combine(dir, "a.TXT"), dir, out strMachineNum, out model));
        // A 1536-byte image gives 96 bytes (1536 / 16), and any other length gives null.
        Assert.Equal(96, KYCommon.BuilderTells(new byte[1536]).Length);
        Assert.Null(KYCommon.BuilderTells(new byte[100]));
    }

    [Fact]
    public void AppendedUploadsKeepTheHeaderCountAndPartialUploadsAreRefused()
    {
        string dir = Notes.TempDir();
        byte[] upload = File.ReadAllBytes(Notes.Fsn(dir, "up.FSN", Day, "AB00000001", "AB00000002"));
        string target = Path.Combine(dir, "GZHM", "m.FSN");
        // The first append creates GZHM and the file; the second adds its records and raises the
        // header count to 4.
        Assert.True(KYCommon.Append2File(Path.Combine(dir, "GZHM"), target, upload));
        Assert.True(KYCommon.Append2File(Path.Combine(dir, "GZHM"), target, upload));
        Assert.Equal(4, KYCommon.GetCounter(target));
        // A truncated upload is refused and leaves the file at 32 + 4 × 1644 = 6608 bytes.
        Assert.False(KYCommon.Append2File(Path.Combine(dir, "GZHM"), target, upload.Take(upload.Length - 10).ToArray()));
        Assert.Equal(32 + 4 * 1644, new FileInfo(target).Length);
        byte[] dat = File.ReadAllBytes(Notes.Dat(dir, "up.DAT", Day, "DD00000001"));
        Assert.True(KYCommon.Append2File(dir, Path.Combine(dir, "m.DAT"), dat));
        Assert.True(KYCommon.Append2File(dir, Path.Combine(dir, "m.DAT"), dat));
        Assert.Equal(2, KYCommon.GetCounter(Path.Combine(dir, "m.DAT")));
        // Write2File writes the bytes as they are, so the copy reads back as a normal FSN.
        Assert.True(KYCommon.Write2File(Path.Combine(dir, "w.FSN"), upload));
        Assert.Equal(2, KYCommon.ReadFromFSN(Path.Combine(dir, "w.FSN")).Count);
    }

    [Fact]
    public void TwoFilesBecomeOneWithTheRightCount()
    {
        string dir = Notes.TempDir();
        string first = Notes.Fsn(dir, "1.FSN", Day, "AB00000001", "AB00000002");
        string second = Notes.Fsn(dir, "2.FSN", Day, "AB00000003");
        string merged = Path.Combine(dir, "merged.FSN");
        // The first merge moves the source into place, so it no longer exists; the second appends
        // its record and updates the count to 3.
        Assert.True(KYCommon.TwoInOneFile(first, merged));
        Assert.False(File.Exists(first));
        Assert.True(KYCommon.TwoInOneFile(second, merged));
        Assert.Equal(3, KYCommon.GetCounter(merged));
        Assert.Equal("AB00000003", KYCommon.ReadFromFSN(merged)[2].Sign);
        string dat = Path.Combine(dir, "m.DAT");
        KYCommon.TwoInOneFile(Notes.Dat(dir, "1.DAT", Day, "D1"), dat);
        KYCommon.TwoInOneFile(Notes.Dat(dir, "2.DAT", Day, "D2", "D3"), dat);
        Assert.Equal(3, KYCommon.GetCounter(dat));
        string ky1 = Ky1(Path.Combine(dir, "m.KY1"), '1', "KY00000001");
        Assert.True(KYCommon.TwoInOneFile(Ky1(Path.Combine(dir, "2.KY1"), '1', "KY00000002", "KY00000003"), ky1));
        Assert.Equal(new[] { "KY00000001", "KY00000002", "KY00000003" }, KYCommon.ReadFromKY1(ky1).Select(n => n.Sign));
        // Merging keeps a single 12-byte header, so 3 records make 12 + 3 × 2280 = 6852 bytes.
        Assert.Equal(12 + 3 * 2280, new FileInfo(ky1).Length);
    }

    [Fact]
    public void FsnToFsn2WritesTheBranchAndOutletIntoTheMachineNumber()
    {
        string dir = Notes.TempDir();
        string source = Notes.Fsn(dir, "s.FSN", Day, "AB00000001", "AB00000002");
        // The conversion deletes the source and writes branch/node/ followed by the model and
        // machine prefix into every record's machine field.
        Assert.True(KYCommon.FsnToFsn2(source, Path.Combine(dir, "d.FSN"), "N01", "B01"));
        Assert.False(File.Exists(source));
        List<SignTypeL2> notes = KYCommon.ReadFromFSN(Path.Combine(dir, "d.FSN"));
        Assert.Equal(2, notes.Count);
        Assert.All(notes, n => Assert.Equal("B01/N01/9000A123456", n.MachineMac));
    }

    [Fact]
    public void StoredFileReachesTheDatabase()
    {
        string dir = Notes.TempDir();
        DateTime day = DateTime.Today.AddHours(8);
        string sign = "FS" + (DateTime.Now.Ticks % 100000000).ToString("D8");
        int count;
        string date;
        // The duplicate serial is stored twice; count returns 2 and date returns the notes' day as
        // yyyyMMdd.
        Assert.True(KYCommon.FileStored(Notes.Fsn(dir, "a.FSN", day, sign, sign), "", "B01", "N01", true, out count, out date));
        Assert.Equal((2, day.ToString("yyyyMMdd")), (count, date));
        Assert.Equal(2, ky_db_data.QuerySignCnt(sign, "", "", day.ToString("yyyy-MM-dd"), day.ToString("yyyy-MM-dd") + " 23:59:59", "B01", "N01"));
        // The test expects exactly one .FSN file to remain in the folder after storing.
        Assert.Single(Directory.GetFiles(dir, "*.FSN"));
        Assert.True(KYCommon.FileStored(Notes.Dat(dir, "b.DAT", day, sign), "", "B01", "N01", false, out count, out date));
        // The DAT note adds a third row, counted here without branch or node filters.
        Assert.Equal(3, ky_db_data.QuerySignCnt(sign, "", "", day.ToString("yyyy-MM-dd"), day.ToString("yyyy-MM-dd") + " 23:59:59", "", ""));

        string bare = Notes.TempDir();
        Assert.True(KYCommon.FileStored(Notes.FsnWithoutImages(bare, "c.FSN", day, "BA" + sign, "BA" + sign), "", "B02", "N02", true, out count, out date));
        Assert.True(KYCommon.FileStored(Notes.FsnWithoutImages(bare, "d.FSN", day, "BA" + sign), "", "B02", "N02", false, out count, out date));
        // count reports only the records of the latest file, 1, while the database holds all 3 for
        // B02/N02.
        Assert.Equal(1, count);
        Assert.Equal(3, ky_db_data.QuerySignCnt("BA" + sign, "", "", day.ToString("yyyy-MM-dd"), day.ToString("yyyy-MM-dd") + " 23:59:59", "B02", "N02"));
    }
}
