// Replacement for the SharpSSH library (not served), with only what SFTPHelper calls; the SSH and
// SFTP work is handed on to SSH.NET, which also reads PuTTY .ppk key files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
    public abstract class SshTransferProtocolBase
    {
        protected readonly string host;
        protected readonly string user;
        protected readonly List<string> identityFiles = new List<string>();
        protected SftpClient client;

        protected SshTransferProtocolBase(string host, string user)
        {
            this.host = host;
            this.user = user;
        }

        public string Password { get; set; }

        public void AddIdentityFile(string privateKeyFile)
        {
            identityFiles.Add(privateKeyFile);
        }

        public bool Connected
        {
            get { return client != null && client.IsConnected; }
        }

        public void Connect()
        {
            Connect(22);
        }

        public void Connect(int port)
        {
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            if (Password != null)
                methods.Add(new PasswordAuthenticationMethod(user, Password));
            foreach (string file in identityFiles)
                methods.Add(new PrivateKeyAuthenticationMethod(user, new PrivateKeyFile(file)));
            client = new SftpClient(new ConnectionInfo(host, port, user, methods.ToArray()));
            try
            {
                client.Connect();
            }
            catch (Exception ex)
            {
                throw new JSchException(ex.Message, ex);
            }
        }

        public void Close()
        {
            client.Disconnect();
        }

        public void Put(string fromFilePath, string toFilePath)
        {
            using (FileStream stream = File.OpenRead(fromFilePath))
                client.UploadFile(stream, toFilePath, true);
        }

        public void Get(string fromFilePath, string toFilePath)
        {
            using (FileStream stream = File.Create(toFilePath))
                client.DownloadFile(fromFilePath, stream);
        }
    }

    public class Sftp : SshTransferProtocolBase
    {
        public Sftp(string sftpHost, string user) : base(sftpHost, user)
        {
        }

        public void Delete(string path)
        {
            client.DeleteFile(path);
        }

        public void Rename(string oldPath, string newPath)
        {
            client.RenameFile(oldPath, newPath);
        }

        //远程文件夹中的文件名
        public ArrayList GetFileList(string path)
        {
            ArrayList list = new ArrayList();
            foreach (var file in client.ListDirectory(path))
            {
                if (file.Name != "." && file.Name != "..")
                    list.Add(file.Name);
            }
            return list;
        }
    }
}

namespace Tamir.SharpSsh.jsch
{
    public class JSchException : Exception
    {
        public JSchException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
