/*
 * Tests the FSN conversion routines end to end on files in a fresh temporary folder. Each test
 * writes notes with the Notes helpers, runs one conversion and reads the results back with
 * KYCommon to check serials, counts, file names and images. The only shared state is the fixed Day
 * timestamp.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DataTypeSDK;
using ICSharpCode.SharpZipLib.Zip;
using ObneDor.TcpServer;
using Xunit;

public class ConversionTests
{
    /// <summary>
    /// A fixed timestamp keeps the expected file names and the date and time text fields constant.
    /// </summary>
    static readonly DateTime Day = new DateTime(2026, 3, 15, 9, 0, 0);

    [Fact]
    public void DataTableExportWritesOnlyImageRowsAndSelectedRows()
    {
        string dir = Notes.TempDir();
        var table = Notes.Table(Day, "AB00000001", "AB00000002", "AB00000003");
        // With the mask { 1, 0, 1 } and the flag set to true, the second row is deselected and the
        // third is expected to be left out for this image type, leaving only the first serial.
        table.Rows[2]["kImageType"] = "JPG";
        string file = Path.Combine(dir, "e.FSN");
        Assert.True(ExportFSN.DataTableExportFSN(table, file, 0, true, new[] { 1, 0, 1 }));
        Assert.Equal(new[] { "AB00000001" }, KYCommon.ReadFromFSN(file).Select(n => n.Sign));
        // With 1 as the third argument, the note is added to the existing file, as the count of 2
        // shows.
        Assert.True(ExportFSN.DataTableExportFSN(Notes.Table(Day, "AB00000004"), file, 1, false, null));
        Assert.Equal(2, KYCommon.GetCounter(file));
        Assert.False(ExportFSN.DataTableExportFSN(Notes.Table(Day), Path.Combine(dir, "none.FSN"), 0, false, null));
    }

    /// <summary>
    /// Compares format and size as one tuple, so a failure shows all three values.
    /// </summary>
    static void AssertJpeg(string path, int width, int height)
    {
        using (var stream = File.OpenRead(path))
        using (var image = Image.FromStream(stream))
            Assert.Equal((ImageFormat.Jpeg.Guid, width, height), (image.RawFormat.Guid, image.Width, image.Height));
    }

    [Fact]
    public void DatBecomesFsnFilesPerBankCodeAndBusinessType()
    {
        string dir = Notes.TempDir();
        // Each spec reads serial:business type, with an optional error code that otherwise comes
        // out as "0000". The serial with '*' is expected to be dropped.
        string dat = Notes.Dat(dir, "d.DAT", Day, "DA00000001:A", "DA00000002:B", "DA00000003:A:14A2", "DA0000000*:A");
        // Outputs are named bank code_output stem_business type, as in BOC_out_A.FSN, and the
        // source DAT is removed.
        Assert.True(ExportFSN.DatToFsn(dat, Path.Combine(dir, "out.FSN"), "BOC"));
        Assert.False(File.Exists(dat));
        var a = KYCommon.ReadFromFSN(Path.Combine(dir, "BOC_out_A.FSN"));
        Assert.Equal(new[] { "DA00000001", "DA00000003" }, a.Select(n => n.Sign));
        Assert.Equal(new[] { "0000", "14A2" }, a.Select(n => n.ErrorCode));
        Assert.Equal(("CNY", "2005", 50, "真币", Day), (a[0].Currency, a[0].Version, a[0].Value, a[0].True, a[0].Date));
        Assert.Equal(Notes.Image(), a[0].imageData);
        Assert.Single(KYCommon.ReadFromFSN(Path.Combine(dir, "BOC_out_B.FSN")));
        // A missing input file makes the conversion report false.
        Assert.False(ExportFSN.DatToFsn(Path.Combine(dir, "missing.DAT"), Path.Combine(dir, "x.FSN"), "BOC"));
    }

    [Fact]
    public void FsnIsSplitByBusinessTypeOnlyWhenAsked()
    {
        string dir = Notes.TempDir();
        // An empty bank code gives _m_A.FSN and _m_B.FSN, one note each after the '*' serial is
        // dropped. The two merges then put both notes into mixed.
        ExportFSN.DatToFsn(Notes.Dat(dir, "d.DAT", Day, "DA00000001:A", "DA00000002:B", "DA0000000*:B"), Path.Combine(dir, "m.FSN"), "");
        string mixed = Path.Combine(dir, "mixed.FSN");
        KYCommon.TwoInOneFile(Path.Combine(dir, "_m_A.FSN"), mixed);
        KYCommon.TwoInOneFile(Path.Combine(dir, "_m_B.FSN"), mixed);
        File.Copy(mixed, Path.Combine(dir, "copy.FSN"));

        // With the split flag true, each business type gets its own file. With false, as below,
        // everything goes to a single _K file.
        Assert.True(ExportFSN.FsnToFsn(mixed, Path.Combine(dir, "t.FSN"), "ICBC", true));
        Assert.False(File.Exists(mixed));
        Assert.Equal(1, KYCommon.GetCounter(Path.Combine(dir, "ICBC_t_A.FSN")));
        Assert.Equal(1, KYCommon.GetCounter(Path.Combine(dir, "ICBC_t_B.FSN")));
        Assert.True(ExportFSN.FsnToFsn(Path.Combine(dir, "copy.FSN"), Path.Combine(dir, "k.FSN"), "ICBC", false));
        Assert.Equal(2, KYCommon.GetCounter(Path.Combine(dir, "ICBC_k_K.FSN")));
        Assert.True(ExportFSN.FsnToFsn(Notes.FsnWithoutImages(dir, "bare.FSN", Day, "AB00000008", "AB00000009"), Path.Combine(dir, "b.FSN"), "ICBC", false));
        Assert.Equal(new[] { "AB00000008", "AB00000009" }, KYCommon.ReadFromFSN(Path.Combine(dir, "ICBC_b_K.FSN")).Select(n => n.Sign));
    }

    [Fact]
    public void FsnToFsn2DropsBadSerialsAnd1980DatesOrWritesBranchAndOutlet()
    {
        string dir = Notes.TempDir();
        string source = Notes.Fsn(dir, "s.FSN", Day, "AB00000001", "AB0000000*");
        byte[] old = File.ReadAllBytes(Notes.Fsn(dir, "1980.FSN", Day, "AB00000003"));
        // Bytes 32 and 33 begin the first record after the 32-byte file header. Zeroing them gives
        // the date that the test name says FsnToFsn2 drops.
        old[32] = old[33] = 0;
        File.WriteAllBytes(Path.Combine(dir, "1980.FSN"), old);
        KYCommon.TwoInOneFile(Path.Combine(dir, "1980.FSN"), source);
        // Three notes now: a good serial, a '*' serial and the zeroed-date note. Only the first is
        // expected to survive.
        Assert.Equal(3, KYCommon.GetCounter(source));
        Assert.True(ExportFSN.FsnToFsn2(source, Path.Combine(dir, "d.FSN"), false));
        Assert.Equal(new[] { "AB00000001" }, KYCommon.ReadFromFSN(Path.Combine(dir, "d.FSN")).Select(n => n.Sign));

        // The two-string overload prefixes MachineMac with the second argument, then the first,
        // each followed by '/', and deletes the source.
        Assert.True(ExportFSN.FsnToFsn2(Notes.Fsn(dir, "o.FSN", Day, "AB00000003"), Path.Combine(dir, "n.FSN"), "N02", "B02"));
        Assert.False(File.Exists(Path.Combine(dir, "o.FSN")));
        Assert.Equal("B02/N02/9000A123456", KYCommon.ReadFromFSN(Path.Combine(dir, "n.FSN")).Single().MachineMac);
    }

    [Fact]
    public void FsnIsDecomposedIntoPartsWithTheirCounts()
    {
        string dir = Notes.TempDir();
        string file = Notes.Fsn(dir, "CNY_20260315090000_0001_000001.FSN", Day, "A1", "A2", "A3", "A4", "A5");
        string[] parts;
        ExportFSN.DecompositionFile(file, 2, out parts);
        Assert.Equal(new[] { 2, 2, 1 }, parts.Select(KYCommon.GetCounter));
        // The five notes in parts of 2 give counts 2, 2 and 1. The third part's name has the time
        // field raised by 3 seconds, from 090000 to 090003.
        Assert.Equal(Path.Combine(dir, "CNY_20260315090003_0001_000001.FSN"), parts[2]);
        Assert.Equal("A5", KYCommon.ReadFromFSN(parts[2]).Single().Sign);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void FsnIsConvertedToTheCounterfeitFormatAndItsPicturesZipped()
    {
        string dir = Notes.TempDir();
        string file = Notes.Fsn(dir, "z.FSN", Day, "A1", "A2");
        File.Copy(file, Path.Combine(dir, "zx-source.FSN"));
        ExportFSN.FsnToZXfsn(Path.Combine(dir, "zx-source.FSN"), Path.Combine(dir, "zx.FSN"));
        // The converted file is expected to be a 32-byte header plus 98 + 46 + 1544 = 1688 bytes
        // per note, so 32 + 2 × 1688 = 3408 bytes.
        Assert.Equal(32 + 2 * (98 + 46 + 1544), new FileInfo(Path.Combine(dir, "zx.FSN")).Length);
        Assert.False(File.Exists(Path.Combine(dir, "zx-source.FSN")));

        // The pictures are zipped beside the source as z.ZIP, named by a three-digit index.
        Assert.True(ExportFSN.PictureExtractionAndZip(file));
        using (var zip = new ZipFile(Path.Combine(dir, "z.ZIP")))
        {
            Assert.Equal(new[] { "000.jpg", "001.jpg" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
            using (var image = Image.FromStream(zip.GetInputStream(zip.GetEntry("001.jpg"))))
                Assert.Equal((384, 32), (image.Width, image.Height));
        }
        Assert.False(ExportFSN.PictureExtractionAndZip(Path.Combine(dir, "missing.FSN")));
    }

    [Fact]
    public void AbcLinesAndPicturesAreWritten()
    {
        string dir = Notes.TempDir();
        string abc = Path.Combine(dir, "out.txt"), pictures = Path.Combine(dir, "pic dir");
        // The '?' in the serial is expected to come out as '_', and fields are separated by "|!".
        Assert.True(ToABC.ToAbc(Notes.Fsn(dir, "a.FSN", Day, "AB?0000001"), abc, pictures, 0, "123456", "9000A"));
        string[] fields = File.ReadAllLines(abc).Single().Split(new[] { "|!" }, StringSplitOptions.None);
        Assert.Equal(new[] { "20260315", "090000", "CNY", "3", "100", "80", "AB_0000001", "1", "RALRINEX-9000A0000123456" }, fields.Take(9));
        Assert.StartsWith(pictures + "\\", fields.Last());
        // The picture name carries today's date from the clock, not Day, and an eight-digit
        // sequence number.
        Assert.EndsWith("RALRINEX-9000A0000123456_" + DateTime.Now.ToString("yyyyMMdd") + "_00000001.jpg", fields.Last());
        AssertJpeg(fields.Last(), 384, 32);
    }

    [Fact]
    public void KyLinesAndPicturesAreWritten()
    {
        string dir = Notes.TempDir();
        string ky = Path.Combine(dir, "out.csv");
        var written = ToKYFile.ToKY(Notes.Fsn(dir, "a.FSN", Day, "AB00000001", "AB00000002"), ky, Path.Combine(dir, "pic dir"), 0);
        string[] lines = File.ReadAllLines(ky);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("20260315090000,AB00000001,2015,CNY,100,真币,," + Notes.Machine + ",", lines[0]);
        string picture = lines[1].Split(',').Last();
        // Pictures go into date and time subfolders taken from the note. Each returned note's
        // imageData is replaced by "Local," and the picture path.
        Assert.Equal(Path.Combine(dir, "pic dir") + "\\20260315\\090000\\9000A123456_20260315_00000002.jpg", picture);
        Assert.Equal("Local," + picture, System.Text.Encoding.ASCII.GetString(written[1].imageData));
        AssertJpeg(picture, 384, 32);
        // A non-FSN path that does not exist gives an empty result.
        Assert.Empty(ToKYFile.ToKY(Path.Combine(dir, "a.TXT"), ky, dir, 0));
    }
}
