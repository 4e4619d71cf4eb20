/*
 * Exports the visible text and image columns of a DataGridView to an .xls workbook through NPOI's
 * HSSF classes, and can later append more grid rows to such a file. ExportExcel builds Sheet1 from
 * scratch: a merged title row, an optional merged totals row, a header row, then one 31-point row
 * per exported grid row. Each image cell is rendered to a JPEG under TmpPath and embedded through
 * LoadImage. AppendExcel reopens a file, finds Sheet1 and writes the grid rows after the last used
 * row, with the same column filter and the same TmpPath file names. Both methods report errors
 * only through a message box, and Exists_excel separately checks for three registry keys.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;

using NPOI.HSSF.Util;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using dorrelia.TortaTra.Framework.KYBLL;
using System.Globalization;
using NPOI.SS.UserModel;

namespace DataTypeSDK
{
    public class NPOIexcel
    {
        /// <summary>
        /// Scratch folder for row images, named by grid row index (0.jpg, 1.jpg, ...). ExportExcel
        /// creates and empties it; AppendExcel writes into it and expects it to exist.
        /// </summary>
        public static string TmpPath = Application.StartupPath + "\\tmp";
        /// <summary>
        /// Returns true when any of the three HKEY_LOCAL_MACHINE subkeys exists; OpenSubKey yields
        /// null for a missing key, so with none present the result is false.
        /// </summary>
        public static bool Exists_excel()
        {
            bool flag = false;
            Microsoft.Win32.RegistryKey LocalMachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey key2003 = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\11.0\Word\InstallRoot\");
            Microsoft.Win32.RegistryKey key2007 = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\12.0\Word\InstallRoot\");
            Microsoft.Win32.RegistryKey key2010 = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Word\InstallRoot\");

            if (key2003 != null) flag = true;
            if (key2007 != null) flag = true;
            if (key2010 != null) flag = true;

            return flag;
        }
        /// <summary>
        /// 导出dataGridView到excel
        /// </summary>
        /// <param name="dgv">DataGridView 控件</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="userName">用户名</param>
        /// <param name="caption">标题</param>
        /// <param name="thisPage">是否只导出选中行</param>
        public static void ExportExcel(DataGridView dgv, string filePath, string userName, string caption,bool thisPage)
        {
            // Any exception, from a bad number to a locked output file, stops the export where it
            // is and is shown in a message box. filePath is only written at the very end, so a
            // failure before that leaves an existing file there untouched.
            try
            {
                // 列数
                int coloumCnt = 0;
                // Next sheet row to create; every CreateRow(rowCnt++) uses it and moves it on, so
                // right after a row is created, rowCnt - 1 is that row's index.
                int rowCnt = 0;

                // Set when the grid has a "kSelected" check box column. Rows are then filtered on
                // that cell's value; a cell never checked holds null and counts as not selected.
                bool isSelected = false;
                // coloumCnt counts exactly the visible text and image columns that later get a
                // header and a data cell, and it sets the width of the merged title rows.
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if ((dgv.Columns[i] is DataGridViewTextBoxColumn || dgv.Columns[i] is DataGridViewImageColumn) && dgv.Columns[i].Visible)
                    {
                        coloumCnt++;
                    }
                    else if (dgv.Columns[i] is DataGridViewCheckBoxColumn && dgv.Columns[i].Name == "kSelected")
                    {
                        isSelected = true;
                    }
                }

                ulong sumValue = 0;
                ulong count = 0;

                string str_excel = "";

                #region 机具统计表
                // Captions without 纸币信息统计 only tally kValue over selected rows into sumValue and
                // count; captions with it build the totals line instead.
                if (caption.IndexOf("纸币信息统计") == -1)
                {
                if (dgv.Columns.Contains("kValue"))
                {
                    for (int i = 0; i < dgv.Rows.Count; i++)
                    {
                        if (!isSelected || Equals(dgv.Rows[i].Cells["kSelected"].Value, true))
                        {
                            count++;
                            // ulong.Parse throws on a null or non-numeric kValue cell, which ends
                            // the export through the catch block.
                            sumValue += ulong.Parse(dgv.Rows[i].Cells["kValue"].Value.ToString());
                        }
                    }
                }
                }
                else
                {
                    ulong sumValue1 = 0;
                    ulong count1 = 0;

                    for (int i = 0; i < dgv.Rows.Count; i++)
                    {
                        // Totals cover every grid row whatever its check box says: fCount 100 and
                        // 50 with fSum 10000 and 5000 give 总张数:150 and 总金额:15000, separated by
                        // eight spaces.
                        count1 += ulong.Parse(dgv.Rows[i].Cells["fCount"].Value.ToString());
                        sumValue1 += ulong.Parse(dgv.Rows[i].Cells["fSum"].Value.ToString());
                    }
                    str_excel = "总张数:" + count1.ToString() + "        总金额:" + sumValue1.ToString();
                }
                #endregion

                // HSSFWorkbook writes the binary .xls format, whatever extension filePath has.
                HSSFWorkbook workbook = new HSSFWorkbook();
                DocumentSummaryInformation dsi = PropertySetFactory.CreateDocumentSummaryInformation();
                dsi.Company = "TortaTra";
                SummaryInformation si = PropertySetFactory.CreateSummaryInformation();
                si.Subject = "test";
                workbook.DocumentSummaryInformation = dsi;
                workbook.SummaryInformation = si;
                // 创建工作表
                ISheet sheet = workbook.CreateSheet("Sheet1");
                // style0, with a 12-point 黑体 font and thin borders, is used for the title, totals
                // and header cells; style below differs only in keeping the default font name and
                // is used for data cells.
                ICellStyle style0 = workbook.CreateCellStyle();
                style0.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                style0.VerticalAlignment = VerticalAlignment.Center;
                
                //添加表格线
                style0.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style0.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style0.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style0.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                IFont font0 = workbook.CreateFont();
                font0.Color = HSSFColor.Black.Index;
                font0.FontName = "黑体";
                font0.FontHeightInPoints = 12;
                style0.SetFont(font0);

                ICellStyle style = workbook.CreateCellStyle();
                style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                style.VerticalAlignment = VerticalAlignment.Center;
                //添加表格线
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                IFont font = workbook.CreateFont();
                font.Color = HSSFColor.Black.Index;
                font.FontHeightInPoints = 12;
                style.SetFont(font);
                IRow row = sheet.CreateRow(rowCnt++);
                // Row heights are in twentieths of a point, so 500 is 25 points.
                row.Height = 500;

                ICell cell = row.CreateCell(0);
                cell.SetCellValue(caption);
                cell.CellStyle = style0;
                // The title spans columns 0 to coloumCnt - 1 of row 0.
                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, coloumCnt - 1));

                // 合并表头标题

                if (str_excel != "")
                {
                    row = sheet.CreateRow(rowCnt++);
                    row.Height = 500;

                    cell = row.CreateCell(0);
                    cell.SetCellValue(str_excel);
                    cell.CellStyle = style0;
                    // Row 1 is merged the same way; when it is present the header row becomes row
                    // 2 instead of row 1.
                    sheet.AddMergedRegion(new CellRangeAddress(1, 1, 0, coloumCnt - 1));
                }

                // Cell 0 of the last title row already exists, so only cells 1 onward are created;
                // styling each cell of the merged range gives the whole range its border.
                for (int i = 0; i<coloumCnt; i++)
                {
                    if (i != 0)
                        cell = row.CreateCell(i);
                    cell.CellStyle = style0;
                }
                
                List<string> columnName = new List<string>();
                int tmpcoloumCnt = 0;
                // The same column filter as coloumCnt is used, so tmpcoloumCnt walks sheet columns
                // 0 to coloumCnt - 1 in step with the header.
                for(int i = 0; i < dgv.Columns.Count; i++)
                {
                    if ((dgv.Columns[i] is DataGridViewTextBoxColumn || dgv.Columns[i] is DataGridViewImageColumn) && dgv.Columns[i].Visible)
                    {
                        columnName.Add(dgv.Columns[i].HeaderText);
                        if (dgv.Columns[i].HeaderText == "冠字号码图像")
                        {
                            // SetColumnWidth takes units of 1/256 of a character, so 30 * 256 is
                            // 30 characters wide.
                            sheet.SetColumnWidth(tmpcoloumCnt, 30 * 256);
                            tmpcoloumCnt++;
                        }
                        else if (dgv.Columns[i].HeaderText == "机具编号")
                        {
                            sheet.SetColumnWidth(tmpcoloumCnt, 35 * 256);
                            tmpcoloumCnt++;
                        }
                        else if (dgv.Columns[i].HeaderText == "冠字号码")
                        {
                            sheet.SetColumnWidth(tmpcoloumCnt, 18 * 256);
                            tmpcoloumCnt++;
                        }
                        else if (dgv.Columns[i].HeaderText == "时间")
                        {
                            sheet.SetColumnWidth(tmpcoloumCnt, 22 * 256);
                            tmpcoloumCnt++;
                        }
                        else if (dgv.Columns[i].HeaderText == "金额")
                        {
                            sheet.SetColumnWidth(tmpcoloumCnt, 18 * 256);
                            tmpcoloumCnt++;
                        }
                        else
                        {
                            // Other columns are sized from the grid pixel width with integer
                            // division: 100 pixels gives 100 / 8 + 3 = 15 characters, or 3840
                            // units.
                            sheet.SetColumnWidth(tmpcoloumCnt, ((dgv.Columns[i].Width / 8) + 3) * 256);
                            tmpcoloumCnt++;
                        }
                    }
                }
                row = sheet.CreateRow(rowCnt++);
                row.Height = 500;
                // columnName was filled by the same filter, so it holds exactly coloumCnt labels
                // in sheet order.
                for (int i = 0; i < coloumCnt; i++)
                {
                    cell = row.CreateCell(i);
                    cell.SetCellValue(columnName[i]);
                    cell.CellStyle = style0;
                }
                // The folder is emptied before rendering, so every row image file is written for
                // this export.
                if (!Directory.Exists(TmpPath))
                {
                    Directory.CreateDirectory(TmpPath);
                }
                DirectoryInfo mydir = new DirectoryInfo(TmpPath);
                FileInfo[] files = mydir.GetFiles();
                foreach (FileInfo f in files)
                {
                    File.Delete(TmpPath + "\\" + f.Name);
                }

                // One drawing patriarch holds all pictures of the sheet; each picture is anchored
                // to its own cell below.
                HSSFPatriarch patriarch = (HSSFPatriarch)sheet.CreateDrawingPatriarch();

                for (int i = 0; i < dgv.Rows.Count; i++)
                {
                    // Every row is exported unless the grid has a kSelected column and thisPage is
                    // true; then only rows whose check box holds true are, and a null cell counts
                    // as unchecked.
                    if (!isSelected || !thisPage || Equals(dgv.Rows[i].Cells["kSelected"].Value, true))
                    {
                        #region 增加一排

                        row = sheet.CreateRow(rowCnt++);
                        // 620 twentieths of a point is 31 points.
                        row.Height = 620;
                        // j is the sheet column. It advances once per exported grid column whether
                        // or not a cell is created, so data stays under the matching header.
                        int j = 0;
                        for (int k = 0; k < dgv.Columns.Count; k++)
                        {
                            // Skips hidden columns and, as the header loop does, every column that
                            // is neither text nor image, so header and data columns line up.
                            if (!dgv.Columns[k].Visible || !(dgv.Columns[k] is DataGridViewTextBoxColumn || dgv.Columns[k] is DataGridViewImageColumn))
                                continue;
                            // Index columns get the grid row index plus one, not a count of
                            // exported rows: with only rows 0 and 3 checked they show 1 and 4.
                            if ("kDataIndex" == dgv.Columns[k].Name || "kIndex_file" == dgv.Columns[k].Name || "fIndex" == dgv.Columns[k].Name || "kIndex" == dgv.Columns[k].Name)
                            {
                                cell = row.CreateCell(j);
                                cell.SetCellValue(i + 1);
                                cell.CellStyle = style;
                                j++;
                            }
                            else if (dgv[k, i].Value != null)
                            {

                                // These columns are stored as numbers; int.Parse throws on a
                                // decimal or out-of-range value, ending the export.
                                if ("kValue" == dgv.Columns[k].Name || "kValue_file" == dgv.Columns[k].Name || "fValue" == dgv.Columns[k].Name || "fCount" == dgv.Columns[k].Name || "fSum" == dgv.Columns[k].Name)
                                {
                                    cell = row.CreateCell(j);
                                    cell.SetCellValue(int.Parse(dgv[k, i].Value.ToString()));
                                    cell.CellStyle = style;
                                }
                                else if (dgv.Columns[k] is DataGridViewImageColumn)
                                {
                                    // An image cell holding DBNull gets no sheet cell and no
                                    // picture, but j still moves on after this branch.
                                    if (System.DBNull.Value != dgv.Rows[i].Cells[k].Value)
                                    {
                                        cell = row.CreateCell(j);
                                        cell.CellStyle = style;
                                        // These two values are passed as the last two arguments of
                                        // ToGrayBitmap for images with an empty kImageType.
                                        int height = 32 * 12;
                                        int width = 32;
                                        Bitmap image;
                                        // kImageType picks the decoding. Empty means
                                        // KYDataLayer1.ToImageData then ToGrayBitmap, and JPG
                                        // means the bytes are already an encoded image. 16BMP goes
                                        // through ToImageData16, given the trimmed kSign length,
                                        // then ToGrayBitmap with 240 and 22. Each result is saved
                                        // as a JPEG named by row index.
                                        if (dgv.Rows[i].Cells["kImageType"].Value.ToString() == "")
                                        {
                                            image = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData(((byte[])dgv.Rows[i].Cells[k].Value)), height, width);
                                            using (FileStream fs = new FileStream(TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg", FileMode.Create))
                                                image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                        else if (dgv.Rows[i].Cells["kImageType"].Value.ToString() == "JPG")
                                        {
                                            MemoryStream ms = new MemoryStream((byte[])dgv.Rows[i].Cells[k].Value);
                                            System.Drawing.Image myImage = System.Drawing.Image.FromStream(ms);
                                            image = (Bitmap)myImage;
                                            using (FileStream fs = new FileStream(TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg", FileMode.Create))
                                                image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }
                                        else if (dgv.Rows[i].Cells["kImageType"].Value.ToString() == "16BMP")
                                        {
                                            image = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData16((byte[])dgv.Rows[i].Cells[k].Value, dgv.Rows[i].Cells["kSign"].Value.ToString().Trim().Length), 240, 22); 
                                            using (FileStream fs = new FileStream(TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg", FileMode.Create))
                                                image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        }

                                        // The anchor runs from column j of the current row to
                                        // column j + 1 of the next, so the picture fills exactly
                                        // this cell: for a data row at sheet row 5, rowCnt is 6
                                        // and the anchor covers rows 5 to 6.
                                        HSSFClientAnchor anchor = new HSSFClientAnchor(0, 0, 0, 0, j, rowCnt - 1, j + 1, rowCnt);

                                        string postion = TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg";
                                        // LoadImage reads this row's JPEG from TmpPath and adds
                                        // its bytes to the workbook.
                                        HSSFPicture picture = (HSSFPicture)patriarch.CreatePicture(anchor, LoadImage(postion, workbook));

                                        picture.LineStyle = LineStyle.None;
                                    }
                                }
                                else if (dgv.Columns[k].Name == "kDate")
                                {
                                    cell = row.CreateCell(j);
                                    // Dates are written as formatted text, so the cell holds a
                                    // string rather than an Excel date value.
                                    cell.SetCellValue(Convert.ToDateTime(dgv[k, i].Value).ToString("yyyy-MM-dd HH:mm:ss"));
                                    cell.CellStyle = style;
                                }
                                else
                                {
                                    cell = row.CreateCell(j);
                                    cell.SetCellValue(dgv[k, i].Value.ToString());
                                    cell.CellStyle = style;
                                }
                                j++;

                            }
                            else
                            {
                                // A null value gives an empty bordered cell in its own column.
                                cell = row.CreateCell(j);
                                cell.CellStyle = style;
                                j++;
                            }

                        }

                        #endregion
                    }
                }
                // On A4 the sheet is scaled to one page wide; FitHeight 0 leaves the number of
                // pages down the sheet unbounded.
                sheet.PrintSetup.Scale = (short)100;
                sheet.PrintSetup.PaperSize = (short)PaperSize.A4;
                sheet.FitToPage = true;
                sheet.PrintSetup.FitHeight = 0;
                sheet.PrintSetup.FitWidth = 1;
                // The images are no longer needed, since AddPicture has already copied their bytes
                // into the workbook.
                files = mydir.GetFiles();
                foreach (FileInfo f in files)
                {
                    File.Delete(TmpPath + "\\" + f.Name);
                }
                // Create truncates, so no trailing bytes of an older, longer file remain.
                using (FileStream excel = File.Create(filePath))
                {
                    workbook.Write(excel);
                    excel.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown; the method returns normally, so the caller gets no
                // signal that the export failed.
                MessageBox.Show(ex.Message);
            }
        }
        //工具方法，仅供调用，读取图片并转换类型
        public static int LoadImage(string path, IWorkbook wb)
        {
            // Reads the whole file into memory, registers it with the workbook as a JPEG, and
            // returns the picture index that CreatePicture expects.
            FileStream file = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            byte[] photoImg = new byte[file.Length];
            file.Read(photoImg, 0, (int)file.Length);
            file.Close();
            return wb.AddPicture(photoImg, NPOI.SS.UserModel.PictureType.JPEG);
        }
        /// <summary>
        /// 追加方式导出
        /// </summary>
        /// <param name="dgv">DataGridView 控件</param>
        /// <param name="filePath">文件路径</param>
        public static void AppendExcel(DataGridView dgv, string filePath)
        {
            // Expects a file in the layout ExportExcel writes, with a sheet named Sheet1, and
            // TmpPath already in place for image files. The workbook is loaded fully into memory
            // and its stream closed, so the same path can be re-created at the end.
            try
            {
                HSSFWorkbook workbook;
                using (FileStream file = File.OpenRead(filePath))
                {
                    workbook = new HSSFWorkbook(file);
                    file.Close();
                }
                // 获取工作表
                ISheet sheet = workbook.GetSheet("Sheet1");

                //设置样式
                ICellStyle style = workbook.CreateCellStyle();
                style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                style.VerticalAlignment = VerticalAlignment.Center;

                //添加表格线
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                IFont font = workbook.CreateFont();
                font.Color = HSSFColor.Black.Index;
                font.FontHeightInPoints = 12;
                style.SetFont(font);

                //导入数据

                int rowindex = sheet.LastRowNum + 1; //获得还没有数据的行
                int colindex = 0;

                IRow row;
                ICell cell;
                //创建数据行
                HSSFPatriarch patriarch = (HSSFPatriarch)sheet.CreateDrawingPatriarch();
                // Every grid row is appended; there is no kSelected filter here.
                for (int i = 0; i < dgv.Rows.Count; i++)
                {
                    row = sheet.CreateRow(rowindex++);
                    row.Height = 620;
                    colindex = 0;
                    for (int j = 0; j < dgv.Columns.Count; j++)
                    {
                        if (!dgv.Columns[j].Visible || !(dgv.Columns[j] is DataGridViewTextBoxColumn || dgv.Columns[j] is DataGridViewImageColumn))
                            continue;
                        // Only kIndex is numbered here; kDataIndex, kIndex_file and fIndex fall
                        // through to the value branches.
                        if ("kIndex" == dgv.Columns[j].Name)
                        {
                            cell = row.CreateCell(colindex);
                            // rowindex has already moved past this row, so the number is the row's
                            // sheet index minus one: a row written at sheet row 10 leaves rowindex
                            // at 11 and shows 9. That matches ExportExcel's numbering when one
                            // title row and one header row precede the data and every grid row was
                            // exported.
                            cell.SetCellValue(rowindex - 3 + 1);
                            cell.CellStyle = style;
                            colindex++;
                        }
                        else if (dgv[j, i].Value != null)
                        {

                            if ("kValue" == dgv.Columns[j].Name || "kValue_file" == dgv.Columns[j].Name || "fValue" == dgv.Columns[j].Name || "fCount" == dgv.Columns[j].Name || "fSum" == dgv.Columns[j].Name)
                            {
                                cell = row.CreateCell(colindex);
                                cell.SetCellValue(int.Parse(dgv[j, i].Value.ToString()));
                                cell.CellStyle = style;
                            }
                            else if (dgv.Columns[j] is DataGridViewImageColumn)
                            {
                                if (System.DBNull.Value != dgv.Rows[i].Cells[j].Value)
                                {
                                    cell = row.CreateCell(colindex);
                                    cell.CellStyle = style;
                                    int height = 32 * 12;
                                    int width = 32;
                                    Bitmap image;
                                    // Same decoding as ExportExcel for the empty and JPG types; no
                                    // other kImageType writes a file here.
                                    if (dgv.Rows[i].Cells["kImageType"].Value.ToString() == "")
                                    {
                                        image = KYDataLayer1.ToGrayBitmap(KYDataLayer1.ToImageData(((byte[])dgv.Rows[i].Cells[j].Value)), height, width);
                                        using (FileStream fs = new FileStream(TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg", FileMode.Create))
                                            image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    else if (dgv.Rows[i].Cells["kImageType"].Value.ToString() == "JPG")
                                    {
                                        MemoryStream ms = new MemoryStream((byte[])dgv.Rows[i].Cells[j].Value);
                                        System.Drawing.Image myImage = System.Drawing.Image.FromStream(ms);
                                        image = (Bitmap)myImage;
                                        using (FileStream fs = new FileStream(TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg", FileMode.Create))
                                            image.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    // If the picture cannot be loaded, for example because no file
                                    // for this row index exists, the column is left without a
                                    // picture. colindex is advanced here, and continue skips the
                                    // shared colindex++ below, so it moves on only once.
                                    try
                                    {
                                        HSSFClientAnchor anchor = new HSSFClientAnchor(0, 0, 0, 0, colindex, rowindex - 1, colindex + 1, rowindex);

                                        string postion = TmpPath + "\\" + i.ToString(CultureInfo.InvariantCulture) + ".jpg";
                                        HSSFPicture picture = (HSSFPicture)patriarch.CreatePicture(anchor, LoadImage(postion, workbook));
                                        picture.LineStyle = LineStyle.None;
                                    }
                                    catch (Exception)
                                    {
                                        colindex++;
                                        continue;
                                    }
                                }
                            }
                            else if (dgv.Columns[j].Name == "kDate")
                            {
                                cell = row.CreateCell(colindex);
                                cell.SetCellValue(Convert.ToDateTime(dgv[j, i].Value).ToString("yyyy-MM-dd HH:mm:ss"));
                                cell.CellStyle = style;
                            }
                            else
                            {
                                cell = row.CreateCell(colindex);
                                cell.SetCellValue(dgv[j, i].Value.ToString());
                                cell.CellStyle = style;
                            }
                            colindex++;

                        }
                        else
                        {
                            cell = row.CreateCell(colindex);
                            cell.CellStyle = style;
                            colindex++;
                        }

                    }

                }
                // Create truncates, the same as in ExportExcel.
                using (FileStream excel = File.Create(filePath))
                {
                    workbook.Write(excel);
                    excel.Close();
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() shows the exception type and stack trace as well as the message.
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
