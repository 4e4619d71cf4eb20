/*
 * Appends lines to one file per day under LogDir. Upload records go to an UploadLog subfolder and
 * exceptions to a Log subfolder. Folders are created as needed, and each line starts with a
 * seconds-resolution timestamp.
 */
using System;
using System.IO;
using System.Text;

namespace KyBll
{
    /// <summary>
    /// 日志: 上传日志与未处理异常日志, 每天一个文件, 都在 LogDir 下
    /// </summary>
    public class MyLog
    {
        /// <summary>
        /// With the empty default, the log folders are made relative to the current working
        /// directory.
        /// </summary>
        public static string LogDir = "";

        //上传日志: LogDir\UploadLog\yyyyMMdd.log
        public static void UploadLog(string str)
        {
            Write("UploadLog", str);
        }

        //异常日志: LogDir\Log\yyyyMMdd.log
        public static void UnHandleException(string str, Exception ex)
        {
            Write("Log", str + "," + ex);
        }

        private static void Write(string dir, string str)
        {
            string path = Path.Combine(LogDir, dir);
            Directory.CreateDirectory(path);
            File.AppendAllText(Path.Combine(path, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,") + str + Environment.NewLine, Encoding.UTF8);
        }
    }
}
