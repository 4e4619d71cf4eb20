/*
 * Wraps a SharpSsh Sftp session built from an SshConnectionInfo and offers connect, close, upload,
 * download, delete, list and rename calls on it. Each file operation first connects on the stored
 * port if the session is not connected. It then catches any exception and reports it as false or
 * null, so callers get no error detail. The session stays open across calls until Close, so
 * several operations can share one connection.
 */
using Tamir.SharpSsh;
using System.Collections;
using Tamir.SharpSsh.jsch;

namespace DataTypeSDK
{
    /// <summary>
    /// Holds connection settings only. A null Pass or IdentityFile means that form of
    /// authentication is not set on the session.
    /// </summary>
    public class SshConnectionInfo
    {
        public string IdentityFile { get; set; }
        public string Pass { get; set; }
        public string Host { get; set; }
        public string User { get; set; }
        public int Port { get; set; }
    }
    public class SFTPHelper
    {
        /// <summary>
        /// The public constructor always creates an Sftp, which is why the casts to Sftp in Delete,
        /// GetFileList and Rename hold.
        /// </summary>
        private Tamir.SharpSsh.SshTransferProtocolBase m_sshCp;
        /// <summary>
        /// This field is public, so a caller can change the port used by Connect() and by the
        /// on-demand connects after construction.
        /// </summary>
        public int port;

        /// <summary>
        /// Private, so no instance can exist without a session object.
        /// </summary>
        private SFTPHelper()
        {
        }

        /// <summary>
        /// 创建Sftp
        /// </summary>
        /// <param name="connectionInfo">连接信息</param>
        public SFTPHelper(SshConnectionInfo connectionInfo)
        {
         
            m_sshCp = new Sftp(connectionInfo.Host, connectionInfo.User);
    
            // When both a password and a key file are given, both are applied.
            if (connectionInfo.Pass != null)
                m_sshCp.Password = connectionInfo.Pass;
            if (connectionInfo.IdentityFile != null)
                m_sshCp.AddIdentityFile(connectionInfo.IdentityFile);
            port = connectionInfo.Port;
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool Connected
        {
            get { return m_sshCp.Connected; }
        }

        /// <summary>
        /// 连接
        /// </summary>
        public void Connect()
        {
            // Connects on the stored port.
            if (!m_sshCp.Connected)
                m_sshCp.Connect(port);
        }
        /// <summary>
        /// 连接
        /// </summary>
        public void Connect(int port)
        {
            // Does nothing if the session is already connected, so passing a different port has no
            // effect on a live session.
            if (!m_sshCp.Connected)
                m_sshCp.Connect(port);
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            if (m_sshCp.Connected)
                m_sshCp.Close();
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localPath">本地文件路径（包含文件名）</param>
        /// <param name="remotePath">远程文件路径（包含文件名）</param>
        public bool Upload(string localPath, string remotePath)
        {
            try
            {
                if (!this.Connected)
                    this.Connect(port);
                // A connect failure throws inside this try and is reported as false, the same as a
                // transfer error.
                m_sshCp.Put(localPath, remotePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remotePath">远程文件路径（包含文件名）</param>
        /// <param name="localPath">本地文件路径（包含文件名）</param>
        public bool Download(string remotePath, string localPath)
        {
            try
            {
                if (!m_sshCp.Connected)
                    this.Connect(port);
                m_sshCp.Get(remotePath, localPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="remotePath">远程文件路径（包含文件名）</param>
        public bool Delete(string remotePath)
        {
            try
            {
                if (!m_sshCp.Connected)
                    this.Connect(port);
                (m_sshCp as Sftp).Delete(remotePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public ArrayList GetFileList(string path)
        {
            try
            {
                if (!m_sshCp.Connected)
                    this.Connect(port);
                // Returns the library's ArrayList of entries for path. Null stands for any
                // failure, including a failed connect.
                var list = (m_sshCp as Sftp).GetFileList(path);
                return list;
            }
            catch
            {
                return null;
            }
        }
        public bool Rename(string oldPath, string newPath)
        {
            try
            {
                if (!m_sshCp.Connected)
                    this.Connect(port);
                (m_sshCp as Sftp).Rename(oldPath, newPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
