/*
 * Provides file-system helpers. They list the files in one directory or a whole tree, delete
 * directory trees and old subdirectories, move or copy files under a name that does not clash,
 * clean file names and append to daily log files. Tree listing uses the instance field dirs as
 * shared scratch state: GetAllFileName clears it, seeds it with the root and lets the recursive
 * GetDirs append every subdirectory, then gathers each directory's files through GetFileName. The
 * static logging path goes from WriteLog to ShareWrite, with GetExceptionMsg formatting
 * exceptions, while MoveFiles reports each move and any failure through MyLog.UploadLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KyBll;
using System.Text;

namespace DataTypeSDK
{
    public class FileOperation
    {
        /// <summary>
        /// 获取指定目录中的文件列表
        /// </summary>
        public List<string> GetFileName(string dirPath, string searchPattern)
        {
            List<string> strs = new List<string>();
            // A missing directory yields an empty list rather than an exception. Only the top
            // level of dirPath is searched, using searchPattern as a Directory.GetFiles wildcard
            // such as "*.txt".
            if (Directory.Exists(dirPath))
            {
                strs.AddRange(Directory.GetFiles(dirPath, searchPattern));
            }
            return strs;
        }

        /// <summary>
        /// Scratch list filled during GetAllFileName whose contents stay until the next call clears
        /// them, so one instance builds one listing at a time.
        /// </summary>
        private List<string> dirs;
        public FileOperation()
        {
            dirs = new List<string>();
        }

        /// <summary>
        /// 获取该目录的所有子目录
        /// </summary>
        private void GetDirs(string dirPath)
        {
            if (Directory.GetDirectories(dirPath).Length > 0)
            {
                foreach (var item in Directory.GetDirectories(dirPath))
                {
                    // Pre-order depth-first walk: each subdirectory is recorded before its
                    // children, so for root\A\B and root\C the list grows A, A\B, C, with order
                    // within a level as GetDirectories returns it.
                    dirs.Add(item);
                    GetDirs(item);
                }
            }
        }
        /// <summary>
        /// 获取该目录及其子目录的所有文件
        /// </summary>
        public List<string> GetAllFileName(string rootPath, string searchPattern)
        {
            // Clearing first discards the previous call's directories, and the root is added
            // before recursion so its own files come first in the result.
            dirs.Clear();
            dirs.Add(rootPath);
            GetDirs(rootPath);
            object[] obj = dirs.ToArray();

            List<string> strs = new List<string>();
            foreach (var item in obj)
            {
                strs.AddRange(GetFileName(item.ToString(), searchPattern));
            }
            return strs;
        }
        public List<string> GetAllFileName(string rootPath)
        {
            return GetAllFileName(rootPath, "*.*");
        }
        /// <summary>
        /// Returns a new list with the same paths in the same order as GetAllFileName(rootPath,
        /// searchPattern).
        /// </summary>
        public List<string> FileName(string rootPath, string searchPattern)
        {
            List<string> stringList = new List<string>();
            foreach (var item in GetAllFileName(rootPath, searchPattern).ToArray())
            {
                stringList.Add(item.ToString());
            }
            return stringList;
        }
        /// <summary>
        /// 获取目录及其一级子目录下的文件（不含Err Files和backup子目录）
        /// </summary>
        public static string[] GetAllFiles(string dir)
        {
            string[] files = Directory.GetFiles(dir);          //先取得大目录下的文件加入要返回的列表
            string[] dirs = Directory.GetDirectories(dir);    //查询子目录
            for (int i = 0; i < dirs.Length; i++)
            {
                // The exclusions compare full path strings ordinally, so only subdirectories named
                // exactly "Err Files" and "backup" directly under dir are skipped, and deeper
                // levels are never searched. The result holds dir's own files first, then each
                // remaining subdirectory's files.
                if (dirs[i] != Path.Combine(dir, "Err Files") && dirs[i] != Path.Combine(dir, "backup"))
                {
                    string[] temp = Directory.GetFiles(dirs[i]);
                    if (temp.Length > 0)
                    {
                        // Arrays have a fixed size, so each non-empty subdirectory grows the
                        // result through a combined array: 3 existing plus 2 new files give 5
                        // elements, old ones first.
                        string[] tempfiles = new string[files.Length + temp.Length];
                        files.CopyTo(tempfiles, 0);
                        temp.CopyTo(tempfiles, files.Length);
                        files = tempfiles;
                    }
                }
            }
            return files;
        }

        #region 日志
        public static void WriteLog(string path, string str, Exception ex = null)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string file;
            string dateDir;

            // The log file is named after the current date in yyyyMMdd form, so every call on the
            // same day appends to the same file.
            dateDir = DateTime.Now.ToString("yyyyMMdd");

            // Log文件名，使用日期
            file = path + "\\" + dateDir + ".log";

            // 如果存在异常对象
            if (ex != null)
            {
                // With an exception, the block from GetExceptionMsg is written and str is not
                // logged. Without one, str follows a timestamp that ends in a colon.
                ShareWrite(FileOperation.GetExceptionMsg(ex, ""), file);
            }
            else
            {
                ShareWrite(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:") + str, file);
            }
            // The cleanup counts every file in path, not only .log files, and runs after the write
            // so the current day's file is among the ten kept.
            string[] files = Directory.GetFiles(path);
            Array.Sort(files, StringComparer.Ordinal);
            // 日志子目录文件个数超过10，删除之前的文件
            if (files.Length > 10)
            {
                // Keeps only the last ten names (yyyyMMdd.log sorts by date): with 13 files, the
                // first 3 are deleted.
                for (int i = 0; i < files.Length - 10; i++)
                {
                    File.Delete(files[i]);
                }
            }
        }

        /// <summary>
        /// Builds a multi-line block framed by asterisk rules with the current time. A non-null ex
        /// adds its type name, message, stack trace and TargetSite, otherwise backStr is recorded.
        /// </summary>
        public static string GetExceptionMsg(Exception ex, string backStr)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("****************************异常文本****************************");
            sb.AppendLine("【呈现时候】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                sb.AppendLine("【异常信息】：" + ex.Message);
                sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
                sb.AppendLine("【异常办法】：" + ex.TargetSite);
            }
            else
            {
                sb.AppendLine("【未处理惩罚异常】：" + backStr);
            }
            sb.AppendLine("***************************************************************");
            return sb.ToString();
        }

        /// <summary>
        /// 多线程调用，写文件方法
        /// </summary>
        /// <param name="content">文本信息</param>
        /// <param name="file">具体文件路径</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void ShareWrite(string content, string file)
        {
            // MethodImplOptions.Synchronized on a static method locks on the type, so calls within
            // this process write one at a time, while FileShare.ReadWrite still lets other handles
            // open the file. FileMode.Append creates a missing file and writes at its end.
            FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            try
            {
                if (fs.CanWrite)
                {
                    // Encoding.Default depends on the runtime and system, so the bytes written for
                    // non-ASCII text such as the Chinese labels vary with the machine's default
                    // encoding.
                    byte[] writeInfo = System.Text.Encoding.Default.GetBytes(content + Environment.NewLine);
                    if (writeInfo.Length > 0)
                    {
                        fs.Write(writeInfo, 0, writeInfo.Length);
                        fs.Flush();
                    }
                }

            }
            finally
            {
                // The finally block closes the stream even when Write or Flush throws, and the
                // exception still reaches the caller.
                fs.Close();
                fs.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 删除文件夹及所有内容
        /// </summary>
        public static void DeleteFolder(string deleteDirectory)
        {
            if (Directory.Exists(deleteDirectory))
            {
                // Depth-first: files are deleted and subdirectories emptied recursively before the
                // directory itself, since Directory.Delete without the recursive flag needs an
                // empty directory. File.Exists is false for a directory, which sends it to the
                // recursive call.
                foreach (string d in Directory.GetFileSystemEntries(deleteDirectory))
                {
                    if (File.Exists(d))
                        File.Delete(d);
                    else
                        DeleteFolder(d);
                }
                Directory.Delete(deleteDirectory);
            }
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        public static bool MoveFiles(string[] files, string desPath, string logPath)
        {
            string currStr = "";
            try
            {
                // When desPath does not exist nothing is moved and the method still returns true.
                if (Directory.Exists(desPath))
                {
                    // Existing names are collected once and each moved name is added to them, so
                    // later files in the same batch also avoid names taken earlier.
                    string[] fileNames = Directory.GetFiles(desPath);

                    List<string> existFileNames = new List<string>();
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        existFileNames.Add(Path.GetFileName(fileNames[i]));
                    }

                    for (int i = 0; i < files.Length; i++)
                    {
                        string temp = Path.GetFileName(files[i]);
                        // currStr keeps the file being handled so the catch block can log which
                        // one failed. Files moved before the failure stay moved, and the method
                        // returns false.
                        currStr = temp;
                        if (existFileNames.Contains(temp))
                        {
                            // Numbering starts at 1 and takes the first free suffix: with a.txt
                            // and a(1).txt present, a.txt is moved as a(2).txt.
                            int count = 0;
                            string strName;
                            do
                            {
                                count++;
                                strName = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(temp), count, Path.GetExtension(temp));
                            } while (existFileNames.Contains(strName));

                            File.Move(files[i], desPath + "\\" + strName);
                            existFileNames.Add(strName);
                            MyLog.UploadLog("local," + Path.GetFileName(strName));
                        }
                        else
                        {
                            File.Move(files[i], desPath + "\\" + temp);
                            existFileNames.Add(temp);
                            MyLog.UploadLog("local," + temp);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MyLog.UploadLog(currStr + "," + GetExceptionMsg(ex, ""));
                return false;
            }
        }

        /// <summary>
        /// 如果日期过期删除
        /// </summary>
        public static void DeleteFolderByDays(string dir, int day)
        {
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetDirectories(dir);
                foreach (string d in dirs)
                {
                    DirectoryInfo tempDir = new DirectoryInfo(d);
                    // TimeSpan.Days counts whole days only, so with day = 7 a folder created 7
                    // days 23 hours ago is kept and one created 8 days ago is deleted. Only direct
                    // subdirectories are checked, and files directly in dir stay.
                    if ((DateTime.Now - tempDir.CreationTime).Days > day)
                    {
                        // Delete(true) removes the folder together with all of its contents.
                        tempDir.Delete(true);
                    }
                }
            }
        }

        /// <summary>
        /// Strips the nine characters Windows forbids in file names and also every space, so "a
        /// b:c?.txt" becomes "abc.txt". An input made only of these characters returns an empty
        /// string.
        /// </summary>
        public static string ReplaceBadCharOfFileName(string fileName)
        {
            string tempName = fileName;
            //\ / : * ? " < > | 
            tempName = tempName.Replace(@"\", string.Empty);
            tempName = tempName.Replace(@"/", string.Empty);
            tempName = tempName.Replace(@":", string.Empty);
            tempName = tempName.Replace(@"*", string.Empty);
            tempName = tempName.Replace(@"?", string.Empty);
            tempName = tempName.Replace(@"""", string.Empty);
            tempName = tempName.Replace(@"<", string.Empty);
            tempName = tempName.Replace(@">", string.Empty);
            tempName = tempName.Replace(@"|", string.Empty);
            tempName = tempName.Replace(@" ", string.Empty);
            return tempName;
        }

        public static void MoveFile(string sourceFile, string desDir)
        {
            try
            {
                string fileName = Path.GetFileName(sourceFile);
                string desFile = string.Format(@"{0}\{1}", desDir, fileName);
                if (File.Exists(desFile))
                {
                    // Suffix numbering starts at 0 here, unlike MoveFiles: with a.txt and a(0).txt
                    // in desDir the file becomes a(1).txt. A missing sourceFile does nothing in
                    // either branch.
                    int i = 0;
                    string pureName = Path.GetFileNameWithoutExtension(sourceFile);
                    string extecsion = Path.GetExtension(sourceFile);
                    string desFileNew = "";
                    do
                    {
                        desFileNew = string.Format(@"{0}\{1}({2}){3}", desDir, pureName, i, extecsion);
                        i++;
                    } while (File.Exists(desFileNew));

                    if (File.Exists(sourceFile))
                    {
                        File.Move(sourceFile, desFileNew);
                    }
                }
                else
                {
                    if (File.Exists(sourceFile))
                    {
                        File.Move(sourceFile, desFile);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        public static void CopyTo(string sourceFile, string desDir)
        {
            try
            {
                string fileName = Path.GetFileName(sourceFile);
                string desFile = string.Format(@"{0}\{1}", desDir, fileName);
                if (File.Exists(desFile))
                {
                    // Uses the same free-name search as MoveFile, starting at (0), but copies the
                    // file, so the source stays in place.
                    int i = 0;
                    string pureName = Path.GetFileNameWithoutExtension(sourceFile);
                    string extecsion = Path.GetExtension(sourceFile);
                    string desFileNew = "";
                    do
                    {
                        desFileNew = string.Format(@"{0}\{1}({2}){3}", desDir, pureName, i, extecsion);
                        i++;
                    } while (File.Exists(desFileNew));

                    if (File.Exists(sourceFile))
                    {
                        File.Copy(sourceFile, desFileNew);
                    }
                }
                else
                {
                    if (File.Exists(sourceFile))
                    {
                        File.Copy(sourceFile, desFile);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
    }
}
