/*
 * Builds DataGridView fixtures and checks ExportTXT text export and NPOIexcel export and append,
 * reading the .xls back with NPOI's HSSFWorkbook. Grid supplies serial, value and machine-type
 * columns, optionally with a checkbox column that ticks every even row. WithPictures adds raw note
 * images, so the Excel path must turn them into pictures.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTypeSDK;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

public class GridExportTests
{
    /// <summary>
    /// AllowUserToAddRows is off so the grid has no trailing new row; kIndex is left empty, so any
    /// number in the export comes from the exporter.
    /// </summary>
    static DataGridView Grid(bool selectColumn, params string[] signs)
    {
        var dgv = new DataGridView { AllowUserToAddRows = false };
        if (selectColumn)
            dgv.Columns.Add(new DataGridViewCheckBoxColumn { Name = "kSelected" });
        dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = "kIndex", HeaderText = "序号" });
        dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = "kSign", HeaderText = "冠字号码" });
        dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = "kValue", HeaderText = "金额" });
        dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = "kMachineType", HeaderText = "机具类型" });
        for (int i = 0; i < signs.Length; i++)
        {
            int row = dgv.Rows.Add();
            //未勾选过的单元格为 null
            if (selectColumn && i % 2 == 0)
                dgv.Rows[row].Cells["kSelected"].Value = true;
            dgv.Rows[row].Cells["kSign"].Value = signs[i];
            dgv.Rows[row].Cells["kValue"].Value = "100";
            dgv.Rows[row].Cells["kMachineType"].Value = "A类点钞机";
        }
        return dgv;
    }

    //冠字号码图像列, kImageType 为空: 原始 1536 字节图像
    static DataGridView WithPictures(DataGridView dgv)
    {
        // The hidden kImageType column sits next to the image column, so each row carries an image
        // type alongside its bytes.
        dgv.Columns.Add(new DataGridViewImageColumn { Name = "kImageSNo", HeaderText = "冠字号码图像" });
        dgv.Columns.Add(new DataGridViewTextBoxColumn { Name = "kImageType", Visible = false });
        foreach (DataGridViewRow row in dgv.Rows)
        {
            row.Cells["kImageSNo"].Value = Notes.Image();
            row.Cells["kImageType"].Value = "";
        }
        return dgv;
    }

    [Fact]
    public void GridIsExportedToTextByPage()
    {
        string file = Path.Combine(Notes.TempDir(), "g.txt");
        // With the checkbox column, only ticked rows A1 and A3 are written, numbered 1 and 3 by
        // their row position plus one.
        Assert.True(ExportTXT.ExportDataGridViewToTXT(file, Grid(true, "A1", "A2", "A3"), 0, true));
        // Page 1 numbers B1 as 10001, so the exported index is page × 10000 + row + 1; this call
        // appends without a second header line.
        Assert.True(ExportTXT.ExportDataGridViewToTXT(file, Grid(false, "B1"), 1, false));
        string[] lines = File.ReadAllLines(file);
        Assert.Equal("序号\t冠字号码\t金额\t机具", lines[0]);
        // Each data line ends with a trailing tab.
        Assert.Equal(new[] { "1\tA1\t100\tA类点钞机\t", "3\tA3\t100\tA类点钞机\t", "10001\tB1\t100\tA类点钞机\t" }, new[] { lines[1], lines[2], lines[3] });
        Assert.Equal(4, lines.Length);
    }

    [Fact]
    public void GridIsExportedToExcelAndAppended()
    {
        string file = Path.Combine(Notes.TempDir(), "g.xls");
        File.WriteAllBytes(file, new byte[1 << 20]);//更长的旧文件
        // Only ticked rows are exported: A1 and the null serial, which is written as "". Row 0
        // holds the title, row 1 the headers and the data starts at row 2.
        NPOIexcel.ExportExcel(WithPictures(Grid(true, "A1", "A2", null)), file, "admin", "冠字号码查询", true);
        // The appended row B1 follows the last exported row, at row 4.
        NPOIexcel.AppendExcel(WithPictures(Grid(false, "B1")), file);
        HSSFWorkbook workbook;
        using (var stream = File.OpenRead(file))
            workbook = new HSSFWorkbook(stream);
        ISheet sheet = workbook.GetSheet("Sheet1");
        // Each of the three raw images is stored as a JPEG picture.
        Assert.Equal(new[] { "jpeg", "jpeg", "jpeg" }, workbook.GetAllPictures().Cast<IPictureData>().Select(p => p.SuggestFileExtension()));
        Assert.Equal("冠字号码图像", sheet.GetRow(1).GetCell(4).StringCellValue);
        Assert.Equal("冠字号码查询", sheet.GetRow(0).GetCell(0).StringCellValue);
        Assert.Equal("冠字号码", sheet.GetRow(1).GetCell(1).StringCellValue);
        // The value "100" from the grid is written as a numeric cell, 100.0.
        Assert.Equal(("A1", 100.0), (sheet.GetRow(2).GetCell(1).StringCellValue, sheet.GetRow(2).GetCell(2).NumericCellValue));
        Assert.Equal(("", 100.0, "A类点钞机"), (sheet.GetRow(3).GetCell(1).StringCellValue, sheet.GetRow(3).GetCell(2).NumericCellValue, sheet.GetRow(3).GetCell(3).StringCellValue));
        Assert.Equal(("B1", "A类点钞机"), (sheet.GetRow(4).GetCell(1).StringCellValue, sheet.GetRow(4).GetCell(3).StringCellValue));
        Assert.Equal(4, sheet.LastRowNum);
        // The result is shorter than the 1 MB file it replaced, so export replaces the old content
        // rather than overwriting only its start.
        Assert.True(new FileInfo(file).Length < 1 << 20);
    }
}
