using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using KyBll;
using dorrelia.TortaTra.Framework.KYBLL;
using System.Security;
using System.Threading;

namespace DataTypeSDK
{
   public  class FtpTest
    {
        public static string FtpAddress = "";//FTP服务器ip地址和端口号如127.0.0.1:21
        /// <summary>
        /// Only DownLoadFile reads this. It is the local folder that downloaded files are written
        /// into, under their remote name.
        /// </summary>
        public static string LocalPath = "";//本地地址
        /// <summary>
        /// FTP目录,为空时为根目录
        /// </summary>
        public static string FtpRemotePath=""; 
        /// <summary>
        /// Every request builds a new NetworkCredential from these two fields, so a change takes
        /// effect on the next call.
        /// </summary>
        public static string FtpUid = "";//账号
        public static string FtpPwd = "";//密码
        #region "文件下载"
        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="filename"></param>
        public static bool DownLoadFile(string filename)
        {
            FtpWebRequest reqFtp = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FtpAddress + "/" + filename));
            reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
            reqFtp.UseBinary = true;
            reqFtp.UsePassive = true;
            reqFtp.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)reqFtp.GetResponse())
                {

                    // The same filename, folders included, is joined to LocalPath, so any
                    // subfolder named in filename must already exist locally.
                    string fullpath = Path.Combine(LocalPath, filename);

                    // FileMode.Create truncates an existing local file with the same name.
                    using (FileStream fs = new FileStream(fullpath, FileMode.Create, FileAccess.Write))
                    {

                        int buffLength = 1024;

                        byte[] buff = new byte[buffLength];

                        int contentLen = 0;

                        Stream s = response.GetResponseStream();

                        // Copies in 1 KB chunks until Read returns 0 at the end of the stream.
                        // Only contentLen bytes of each chunk are written, because a read can
                        // return fewer than 1024.
                        while ((contentLen = s.Read(buff, 0, buffLength)) > 0)
                        {

                            fs.Write(buff, 0, contentLen);

                        }
                    }
                }
                Console.WriteLine(filename + " download!");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Any failure, including one partway through the copy, returns false, and the
                // bytes already written stay in the local file.
                return false;
            }
            return true;
        }
        #endregion
        #region "文件列表获取"
        /// <summary>
        /// 文件列表获取
        /// </summary>
        /// <returns></returns>
        public static List<string> GetFileList()
        {
            List<string> GetFileDir = new List<string>();
            string url = "ftp://" + FtpAddress;
            if (FtpRemotePath != "")
            {
                url = "ftp://" + FtpAddress + "/" + FtpRemotePath;
            }
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(url);
            ftpWebRequest.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            // ListDirectoryDetails returns the server's full listing lines (permissions, sizes,
            // dates), not bare names, and each line is added without parsing.
            ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.UsePassive = true;
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string temp;
                        while ((temp = reader.ReadLine()) != null)
                        {
                            GetFileDir.Add(temp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // On error the caller gets null rather than an empty list, so an empty folder and
                // a failed request can be told apart.
                GetFileDir = null;
            }
            return GetFileDir;
        }
        #endregion
        /// <summary>
        /// 获取目录列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDirList()
        {
            List<string> GetFileDir = new List<string>();
            string url = "ftp://" + FtpAddress;
            if (FtpRemotePath != "")
            {
                url = "ftp://" + FtpAddress + "/" + FtpRemotePath;
            }
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(url);
            ftpWebRequest.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            // ListDirectory returns one entry name per line. This is the only difference from
            // GetFileList, and the entries are not filtered to directories here.
            ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectory;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.UsePassive = true;
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string temp;
                        while ((temp = reader.ReadLine()) != null)
                        {
                            GetFileDir.Add(temp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                GetFileDir = null;
            }
            return GetFileDir; 
        }
        #region "文件上传"
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="localFile">文件物理路径</param>
        /// <returns></returns>
        public static bool UploadFile(string localFile)
        {
            bool IsUploadSuccess = true;
            FileInfo fi = new FileInfo(localFile);
            // The stream is closed on both paths, so a failed upload leaves the local file free.
            FileStream fsr = fi.OpenRead();
            long fileLength = fsr.Length;
            string url = "ftp://" + FtpAddress + "/" + fi.Name + ".tmp";
            if (FtpRemotePath != "")
            {
                url = "ftp://" + FtpAddress + "/" + FtpRemotePath + "/" + fi.Name + ".tmp";
            }
            FtpWebRequest ftpWebRequest = (FtpWebRequest)FtpWebRequest.Create(url);
            ftpWebRequest.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.ContentLength = fileLength;
            // Timeout is in milliseconds, which gives 10 s for getting the request stream and the
            // response.
            ftpWebRequest.Timeout = 10000;
            Stream ftpStream;
            try
            {
                //上传临时文件
                ftpStream = ftpWebRequest.GetRequestStream();
                int bufferLength = 2048;
                byte[] buffer = new byte[bufferLength];
                int contentLen;
                while ((contentLen = fsr.Read(buffer, 0, bufferLength)) > 0)
                {
                    ftpStream.Write(buffer, 0, contentLen);
                }
                // Both streams are closed before the rename, because the transfer of the .tmp file
                // completes only when the data stream closes.
                fsr.Close();
                ftpStream.Close();
                ftpStream.Dispose();
                //重命名
                ftpWebRequest = (FtpWebRequest)FtpWebRequest.Create(url);
                ftpWebRequest.Credentials = new NetworkCredential(FtpUid, FtpPwd);
                ftpWebRequest.Method = WebRequestMethods.Ftp.Rename;
                ftpWebRequest.RenameTo = fi.Name;
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.ContentLength = fileLength;
                ftpWebRequest.Timeout = 10000;
                // The empty using block only sends the rename and disposes the response. An error
                // reply arrives as an exception and is handled below.
                using (FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                MyLog.UploadLog("FTP," + ex.ToString());
                IsUploadSuccess = false;
                fsr.Close();
                // Abort cancels whichever request is current at that point, either the upload or
                // the rename.
                ftpWebRequest.Abort();
            }
            return IsUploadSuccess;
        }

        #endregion
        #region "文件上传"
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="files">文件物理路径</param>
        /// <returns></returns>
        public static bool UploadFiles(List<string> files)
        {
            // Starts false and becomes true on the first file that uploads, so the result means at
            // least one success, not all of them. An empty list returns false.
            bool IsUploadSuccess = false;
            foreach (var file in files)
            {
                // Empty paths and missing files are skipped with no log entry. Because of
                // short-circuiting, UploadFile runs only for files that exist.
                if (file != "" && File.Exists(file) && UploadFile(file))
                {
                    IsUploadSuccess = true;

                    // Waits 3 seconds after each successful upload before deleting the local file,
                    // which also spaces out consecutive uploads.
                    Thread.Sleep(3000);

                    // Files that failed stay on disk, so a later call can retry them.
                    File.Delete(file);

                    MyLog.UploadLog("FTP," + Path.GetFileName(file));
                }
            }
            return IsUploadSuccess;
        }

        #endregion
        /// <summary>
        /// 判断是否能连接到FTP服务器
        /// </summary>
        /// <returns></returns>
        public static bool CanConnect()
        {
            string url = "ftp://" + FtpAddress;
            if (FtpRemotePath != "")
            {
                url = "ftp://" + FtpAddress + "/" + FtpRemotePath;
            }
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(url);
            ftpWebRequest.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            // The test is whether a directory listing of the configured folder succeeds. A wrong
            // FtpRemotePath therefore also gives false, not only a bad host or login.
            ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.UsePassive = true;
            try
            {
                using (var ss = (FtpWebResponse)ftpWebRequest.GetResponse())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Creates dir below FtpRemotePath, or below the server root when that is empty. Any
        /// failure of the request, whatever its cause, returns false.
        /// </summary>
        public static bool FtpMakeDir(string dir)
        {           
            string uri = "";
            if (FtpRemotePath == "")
            {
                uri = "ftp://" + FtpAddress + "/" + dir;
            }
            else
            {
                uri = "ftp://" + FtpAddress + "/" + FtpRemotePath + "/" + dir;
            }
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(uri);
            req.Credentials = new NetworkCredential(FtpUid, FtpPwd);
            req.Method = WebRequestMethods.Ftp.MakeDirectory;
            try
            {
                FtpWebResponse resp = (FtpWebResponse)req.GetResponse();
                resp.Close();
            }
            catch (Exception ex)
            {
                req.Abort();
                return false;
            }
            req.Abort();
            return true;
        }

    }
}
