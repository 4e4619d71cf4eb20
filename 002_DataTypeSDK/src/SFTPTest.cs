/*
 * Runs SFTP uploads and checks through SFTPHelper, using connection settings held in public
 * instance fields. Each public method builds a new SshConnectionInfo from those fields, choosing
 * key-file or password authentication but not both. It then uses its own SFTPHelper and closes it
 * in finally. An upload sends the file under a .tmp name, lists the remote folder, deletes any
 * file that already has the final name, and renames the .tmp file into place. UploadFiles does
 * this for a batch over one connection and logs each upload through MyLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using dorrelia.TortaTra.Framework.KYBLL;
using KyBll;
using System.IO;

namespace DataTypeSDK
{
   public class SFTPTest
    {
        /// <summary>
        /// FTP账户信息
        /// </summary>
        public string user = "";//Ftp账户 
        public string passwork = "";//密码
        public string host = "";//ip地址
        /// <summary>
        /// When true, only IdentityFile is passed on and passwork is ignored. When false, only
        /// passwork is passed on.
        /// </summary>
        public bool isKeyAuthentication = false;//使用公私钥验证方式
        public string IdentityFile = "";//如果采用公私钥验证方式，只需要输入建档的私钥存储路径就可以了。
        /// <summary>
        /// UploadFiles joins this to file names with "/" and sets the field to "." when it is
        /// empty.
        /// </summary>
        public string RemoteDir = "";//远程文件夹路径
        public int port = 22;//ftp端口，可自定义
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="file">本地文件路径</param>
        /// <param name="deleteSorceFile">是否删除本地源文件</param>
        /// <returns></returns>
        public bool UploadFile(string file, bool deleteSorceFile)
        {
            bool isSuccess = true;
            SshConnectionInfo con = new SshConnectionInfo();
            con.User = user;
            con.Host = host;
            con.Port = port;
            if (isKeyAuthentication == true)
            {
                con.IdentityFile = IdentityFile;
            }
            else
            {
                con.Pass = passwork;
            }
            SFTPHelper client = new SFTPHelper(con);
            try
            {
                // RemoteDir is joined to the name with no separator. For RemoteDir "up/" and file
                // C:\d\a.txt, the temporary target is "up/a.txt.tmp" and the final one is
                // "up/a.txt".
                string tempRemoteFile = RemoteDir + Path.GetFileName(file) + ".tmp";
                string remoteFile = RemoteDir + Path.GetFileName(file);
                if (!client.Upload(file, tempRemoteFile))
                    return false;
                // An empty RemoteDir lists the login folder as ".".
                var files = client.GetFileList(RemoteDir == "" ? "." : RemoteDir);
                // GetFileList returns null on failure, and calling Contains on null throws, which
                // the catch below turns into false.
                if (!files.Contains(Path.GetFileName(file)))
                {
                    isSuccess = client.Rename(tempRemoteFile, remoteFile);//不存在的情况下，可直接重命名文件
                }
                else
                {
                    // The result of the delete is ignored; only the rename result decides success.
                    client.Delete(remoteFile);
                    isSuccess = client.Rename(tempRemoteFile, remoteFile);//已存在的情况下，必须先删除服务器上存在的重名文件，然后再重命名文件
                }

                // The local file is deleted only after a successful upload and rename. Helper
                // failures return false rather than throwing, so they are checked here.
                if (deleteSorceFile && isSuccess)
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
            }
            finally
            {
                client.Close();
            }
            return isSuccess;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="files">本地文件路径</param>
        /// <param name="deleteSorceFile">是否删除本地源文件</param>
        /// <returns></returns>
        public bool UploadFiles(List<string> files, bool deleteSorceFile)
        {
            bool isSuccess = true;
            SshConnectionInfo con = new SshConnectionInfo();
            con.User = user;
            con.Host = host;
            con.Port = port;
            if (isKeyAuthentication == true)
            {
                con.IdentityFile = IdentityFile;
            }
            else
            {
                con.Pass = passwork;
            }
            SFTPHelper client = new SFTPHelper(con);
           // 连接FTP服务器
            try
            { 
                // A connect failure is logged and the method returns false.
                bool connected = false;
            try
            {
                // Any exception from Connect skips the line connected = true, so the batch loop
                // never runs.
                if (!client.Connected) client.Connect(port);
                connected = true;
            }
            catch (Exception ex)
            {
                MyLog.UploadLog("SFTP," + ex.Message);
                isSuccess = false;
            }
            if (connected)
            {
                foreach (var file in files)
                {
                    // Without a RemoteDir both names are bare, so they resolve in the login
                    // folder.
                    string tempRemoteFile = Path.GetFileName(file) + ".tmp";
                    string newFileName = Path.GetFileName(file);
                    if (RemoteDir != "")
                    {
                        tempRemoteFile = RemoteDir + "/" + Path.GetFileName(file) + ".tmp";
                        newFileName = RemoteDir + "/" + Path.GetFileName(file);
                    }
                    // A failed upload is skipped and counted as a failure; the local file stays.
                    if(client.Upload(file, tempRemoteFile))//上传临时文件
                    {
                        // This writes the field itself. After the first upload with an empty
                        // RemoteDir, later files in the loop and later calls on this instance use
                        // "./name" paths.
                        if (RemoteDir == "") RemoteDir = ".";
                        // A null listing makes Contains throw. The outer catch then logs it and
                        // ends the whole batch with false, leaving the remaining files unsent.
                        var fs = client.GetFileList(RemoteDir);

                        // The listing holds plain file names, so the file is looked up by its plain name.
                        if (!fs.Contains(Path.GetFileName(file)))
                        {
                            client.Rename(tempRemoteFile, newFileName);//不存在的情况下，可直接重命名文件
                        }
                        else
                        {
                            // The results of the delete and the rename are not checked, so the
                            // success log and the local deletion follow any successful upload of
                            // the .tmp file.
                            client.Delete(newFileName);
                            client.Rename(tempRemoteFile, newFileName);//已存在的情况下，必须先删除服务器上存在的重名文件，然后再重命名文件
                        }

                        MyLog.UploadLog("SFTP," + Path.GetFileName(file));//记录文件上传成功的日志
                        if (deleteSorceFile)
                        {
                            File.Delete(file);
                        }
                    }
                    else
                        isSuccess = false;
                }
            }
            }
            catch (Exception ex)
            {
                MyLog.UploadLog("SFTP," + ex.ToString());
                isSuccess = false;
            }
            finally
            {
                client.Close();
            }
            return isSuccess;
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="path">远程目录</param>
        /// <returns></returns>
        public ArrayList GetFileList(string path)
        {
            // An empty path lists the login folder.
            if (path == "") path = ".";
            ArrayList list = new ArrayList();
            SshConnectionInfo con = new SshConnectionInfo();
            con.User = user;
            con.Host = host;
            con.Port = port;
            if (isKeyAuthentication == true)
            {
                con.IdentityFile = IdentityFile;
            }
            else
            {
                con.Pass = passwork;
            }
            SFTPHelper client = new SFTPHelper(con);
            // 连接FTP服务器
            try
            {
                // The helper connects on demand and returns null instead of throwing on failure,
                // so this method returns null when listing fails.
                list = client.GetFileList(path);
            }
            catch (Exception ex)
            {
                string err = ex.Message;//连接异常或未登录
            }
            finally
            {
                client.Close();
            }
            return list;
        }
        /// <summary>
        /// 判断是否能连接到FTP服务器
        /// </summary>
        /// <returns></returns>
        public bool IsCanConnect()
        {
            bool flag = false;
            ArrayList list = new ArrayList();
            SshConnectionInfo con = new SshConnectionInfo();
            con.User = user;
            con.Host = host;
            con.Port = port;
            if (isKeyAuthentication == true)
            {
                con.IdentityFile = IdentityFile;
            }
            else
            {
                con.Pass = passwork;
            }
            SFTPHelper client = new SFTPHelper(con);
            // 连接FTP服务器
            try
            {
                // Any exception from Connect becomes false. Close in finally ends the test session
                // in either case.
                client.Connect(port);
                flag = client.Connected;
            }
            catch (Exception ex)
            {
                flag = false;//连接异常或未登录
            }
            finally
            {
                client.Close();
            }
            return flag;
        }
    }
}
