using System.IO;
using System.Windows.Forms;
using DataTypeSDK;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

public class GridExportTests
{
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
            if (selectColumn)
                dgv.Rows[row].Cells["kSelected"].Value = i % 2 == 0;
            dgv.Rows[row].Cells["kSign"].Value = signs[i];
            dgv.Rows[row].Cells["kValue"].Value = "100";
            dgv.Rows[row].Cells["kMachineType"].Value = "A类点钞机";
        }
        return dgv;
    }

    [Fact]
    public void GridIsExportedToTextByPage()
    {
        string file = Path.Combine(Notes.TempDir(), "g.txt");
        Assert.True(ExportTXT.ExportDataGridViewToTXT(file, Grid(true, "A1", "A2", "A3"), 0, true));
        Assert.True(ExportTXT.ExportDataGridViewToTXT(file, Grid(false, "B1"), 1, false));
        string[] lines = File.ReadAllLines(file);
        Assert.Equal("序号\t冠字号码\t金额\t机具", lines[0]);
        Assert.Equal(new[] { "1\tA1\t100\tA类点钞机\t", "3\tA3\t100\tA类点钞机\t", "10001\tB1\t100\tA类点钞机\t" }, new[] { lines[1], lines[2], lines[3] });
        Assert.Equal(4, lines.Length);
    }

    [Fact]
    public void GridIsExportedToExcelAndAppended()
    {
        string file = Path.Combine(Notes.TempDir(), "g.xls");
        NPOIexcel.ExportExcel(Grid(true, "A1", "A2", "A3"), file, "admin", "冠字号码查询", true);
        NPOIexcel.AppendExcel(Grid(false, "B1"), file);
        ISheet sheet;
        using (var stream = File.OpenRead(file))
            sheet = new HSSFWorkbook(stream).GetSheet("Sheet1");
        Assert.Equal("冠字号码查询", sheet.GetRow(0).GetCell(0).StringCellValue);
        Assert.Equal("冠字号码", sheet.GetRow(1).GetCell(1).StringCellValue);
        Assert.Equal(("A1", 100.0), (sheet.GetRow(2).GetCell(1).StringCellValue, sheet.GetRow(2).GetCell(2).NumericCellValue));
        Assert.Equal("A3", sheet.GetRow(3).GetCell(1).StringCellValue);
        Assert.Equal(("B1", "A类点钞机"), (sheet.GetRow(4).GetCell(1).StringCellValue, sheet.GetRow(4).GetCell(3).StringCellValue));
        Assert.Equal(4, sheet.LastRowNum);
    }
}
