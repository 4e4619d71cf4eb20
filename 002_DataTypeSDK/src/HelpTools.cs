/*
 * Writes the visible text columns of a DataGridView to a tab-separated text file, and declares
 * wininet FTP entry points and two byte-array record structs. With page 0, ExportDataGridViewToTXT
 * deletes any existing file and writes the header line before the rows. With any other page number
 * it only appends rows, numbering them from page * 10000 + 1. So page 0 has to come first for a
 * file to get a header. The APIs class and the two structs hold no logic of their own.
 */
using System;
using System.Windows.Forms;

using System.IO;
using dorrelia;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DataTypeSDK
{
    public class ExportTXT
    {
        /// <summary>
        /// Returns true once all rows are written and false if any step throws; the exception
        /// itself is discarded. When page is 0, the grid has a kSelected check box column and
        /// thisPage is true, only checked rows are written.
        /// </summary>
        static public bool ExportDataGridViewToTXT(string fileName, DataGridView dgv, int page, bool thisPage)
        {
            try
            {
               
                // Header labels are gathered only for page 0, from visible text box columns in
                // grid order; four long header texts are swapped for shorter labels.
                List<string> columnName = new List<string>();
                bool isSelected = false;
                if (page == 0)
                {
                    for (int i = 0; i < dgv.Columns.Count; i++)
                    {
                        if(dgv.Columns[i].Visible && dgv.Columns[i] is DataGridViewTextBoxColumn)
                        {
                            string tmp = (dgv.Columns[i] as DataGridViewTextBoxColumn).HeaderText;
                            if (tmp == "机具类型")
                                tmp = "机具";
                            else if (tmp == "真假标志")
                                tmp = "真假";
                            else if (tmp == "分行编号")
                                tmp = "分行";
                            else if (tmp == "支行编号")
                                tmp = "支行";
                            columnName.Add(tmp);
                        }
                        else if (dgv.Columns[i] is DataGridViewCheckBoxColumn && dgv.Columns[i].Name == "kSelected")
                        {
                            isSelected = true;
                        }
                    }

                    // Deleting first matters because the writer below opens in append mode;
                    // without it a new export would be added to the end of an older file.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                // Append mode lets calls for later pages add to the file that the page 0 call
                // started.
                using (StreamWriter sw = new StreamWriter(fileName, true))
                {
                    if (page == 0)
                    {
                        string str = "";
                        for (int i = 0; i < columnName.Count; i++)
                        {
                            // Labels are tab-joined with no tab after the last one, and a 时间 or
                            // 机具编号 label gets one extra tab before and after it: 序号, 时间, 金额 gives
                            // 序号\t\t时间\t\t金额.
                            if (i == columnName.Count - 1)
                                str = str + columnName[i];
                            else if (columnName[i] == "时间" || columnName[i] == "机具编号")
                                str = str + "\t" + columnName[i] + "\t" + "\t";
                            else
                                str = str + columnName[i] + "\t";
                        }
                        sw.WriteLine(str);
                    }

                    for (int i = 0; i < dgv.Rows.Count; i++)
                    {
                        // A null check box value counts as unchecked, since Equals only matches a
                        // boxed true.
                        if (!isSelected || !thisPage || Equals(dgv.Rows[i].Cells["kSelected"].Value, true))
                        {
                            string str = "";
                            // Row cells use the same visible text box column filter as the header,
                            // so values line up with labels, but every value, the last included,
                            // is followed by a tab.
                            for (int k = 0; k < dgv.Columns.Count; k++)
                            {
                                if (dgv.Columns[k].Visible && dgv.Columns[k] is DataGridViewTextBoxColumn)
                                {
                                    // The 序号 column is rebuilt from page and row index instead of
                                    // read from the grid: page 2, row index 4 gives 2 * 10000 + 5
                                    // = 20005.
                                    if (dgv.Columns[k].HeaderText == "序号")
                                    {
                                        str = str + ((page) * 10000 + (i + 1)).ToString() + "\t";
                                    }
                                    else if (dgv.Rows[i].Cells[k].Value != null)
                                    {
                                        str += dgv.Rows[i].Cells[k].Value.ToString() + "\t";
                                    }
                                    else
                                    {
                                        // A null cell is written as a single space so the line
                                        // keeps the same number of columns.
                                        str += " " + "\t";
                                    }
                                }
                            }
                            sw.WriteLine(str);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
    /// <summary>
    /// P/Invoke declarations for wininet.dll; handles are passed and returned as int, and the two
    /// A-suffixed entry points are bound with CharSet.Ansi.
    /// </summary>
    public static class APIs
    {
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "InternetOpen")]
        public static extern int InternetOpen(string lpszCallerName, int dwAccessType, string lpszProxyName, string lpszProxyBypass, int dwFlags);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "InternetConnect")]
        public static extern int InternetConnect(int hInternetSession, string lpszServerName, int nProxyPort, string lpszUsername, string lpszPassword, int dwService, int dwFlags, int dwContext);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "FtpFindFirstFile", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int FtpFindFirstFile(int hConnect, string lpszSearchFile, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] FileData dirData, uint ulFlags, int ulContext);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "FtpGetFile")]
        public static extern int FtpGetFile(int hConnect, string lpszRemoteFile, string lpszNewFile, int fFailIfExists, int dwFlagsAndAttributes, uint dwFlags, int dwContext);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "FtpDeleteFile")]
        public static extern bool FtpDeletefile(int hConnect, string lpszFileName);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "InternetCloseHandle")]
        public static extern int InternetCloseHandle(int hInet);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "FtpPutFile")]
        public static extern int FtpPutFile(int hConnect, string lpszLocalFile, string lpszNewRemoteFile, uint dwFlags, int dwContext);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "FtpSetCurrentDirectoryA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int FtpSetCurrentDirectoryA(int hConnect, string lpszDirectory);
        [System.Runtime.InteropServices.DllImportAttribute("wininet.dll", EntryPoint = "InternetFindNextFileA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int InternetFindNextFileA(int hFind, [System.Runtime.InteropServices.In()][System.Runtime.InteropServices.Out()] FileData lpvFindData);
    }
    /// <summary>
    /// A plain value type whose array fields start out null; no lengths are fixed here, so array
    /// sizes come from the code that fills it.
    /// </summary>
    public struct CRHHead
    {
        public byte[] Date;			//日期 YYYYMMDD
        public byte[] BankCode;		//银行编号
        public byte[] NodeCode;		//网点编号
        public byte Business;       //业务类型 出库:0x01 入库:0x02 回笼清分:0x11
        public byte[] Counter;      //柜员号
        public byte IsCashClearingCenter;	//现金调剂中心的标志 中心: 非0 支行或网点：0
        public byte FileVer;        //文件版本号
        public byte MachineType;       //机具类型
        public byte[] MachineModel;       //机具型号
        public byte[] MachineNumber;       //机具唯一标识
        public byte[] BusinessInfo;		//业务信息 按照统一的规定如：6位入库码，22位
        public byte[] Reserved;		   //预留
    }

    /// <summary>
    /// As with CRHHead, the array fields are null until assigned and carry no fixed length.
    /// </summary>
    public struct CRHRecord
    {
        public byte[] Time;			//时间 年月日时分秒  YYYYMMDDhhmmss
        public byte[] Sign;   		//冠字号 
        public byte SignVersion;	//冠字号版本
        public byte SignValue;      //面值代码 0x, 1x 代表第2套人民币
    }
}
