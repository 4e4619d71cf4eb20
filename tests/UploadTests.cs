using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataTypeSDK;
using Xunit;

public class UploadTests
{
    /// <summary>
    /// Overwrites any file of the same name, so k2.FSN can be made again.
    /// </summary>
    static string LocalFile(string dir, string name, string text)
    {
        string file = Path.Combine(dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    /// <summary>
    /// FtpTest settings are static and shared, so each test sets all four before use.
    /// </summary>
    static void Ftp(string password)
    {
        FtpTest.FtpAddress = "127.0.0.1:2121";
        FtpTest.FtpRemotePath = "upload";
        FtpTest.FtpUid = "ftpuser";
        FtpTest.FtpPwd = password;
    }

    [Fact]
    public void FtpUploadsListsDownloadsAndMakesFolders()
    {
        string dir = Notes.TempDir();
        Ftp("ftppass");
        Assert.True(FtpTest.CanConnect());
        Assert.True(FtpTest.UploadFile(LocalFile(dir, "one.FSN", "one")));
        Assert.Equal("one", File.ReadAllText("/home/ftpuser/upload/one.FSN"));
        // No .tmp file is left beside the uploaded one.
        Assert.False(File.Exists("/home/ftpuser/upload/one.FSN.tmp"));
        Assert.Contains(FtpTest.GetFileList(), line => line.EndsWith("one.FSN"));
        Assert.Contains("one.FSN", FtpTest.GetDirList().Select(Path.GetFileName));

        var files = new List<string> { LocalFile(dir, "two.FSN", "two"), LocalFile(dir, "three.FSN", "three") };
        Assert.True(FtpTest.UploadFiles(files));
        Assert.All(files, f => Assert.False(File.Exists(f)));
        Assert.Equal("three", File.ReadAllText("/home/ftpuser/upload/three.FSN"));

        // DownLoadFile keeps the remote relative path under LocalPath, so the upload subfolder has
        // to exist first.
        FtpTest.LocalPath = dir;
        Directory.CreateDirectory(Path.Combine(dir, "upload"));
        Assert.True(FtpTest.DownLoadFile("upload/two.FSN"));
        Assert.Equal("two", File.ReadAllText(Path.Combine(dir, "upload", "two.FSN")));
        Assert.False(FtpTest.DownLoadFile("upload/none.FSN"));
        Assert.True(FtpTest.FtpMakeDir("made"));
        Assert.True(Directory.Exists("/home/ftpuser/upload/made"));
        // Making a folder that already exists gives false.
        Assert.False(FtpTest.FtpMakeDir("made"));
    }

    [Fact]
    public void FtpWithAWrongPasswordFails()
    {
        Ftp("wrong");
        Assert.False(FtpTest.CanConnect());
        Assert.Null(FtpTest.GetFileList());
        string file = LocalFile(Notes.TempDir(), "x.FSN", "x");
        Assert.False(FtpTest.UploadFile(file));
        // AppendAllText would throw if the failed upload had left the file open without sharing.
        File.AppendAllText(file, "y");//下一周期仍可续写等待上传的文件
    }

    [Fact]
    public void SftpWithPasswordReplacesAFileOfTheSameName()
    {
        string dir = Notes.TempDir();
        var sftp = new SFTPTest { host = "127.0.0.1", port = 22, user = "sftpuser", passwork = "sftppass" };
        Assert.True(sftp.IsCanConnect());
        Assert.True(sftp.UploadFile(LocalFile(dir, "same.FSN", "first"), false));
        // After the second upload of the same name, the server holds the second content and the
        // local file is deleted.
        Assert.True(sftp.UploadFile(LocalFile(dir, "same.FSN", "second"), true));
        Assert.Equal("second", File.ReadAllText("/home/sftpuser/same.FSN"));
        Assert.False(File.Exists(Path.Combine(dir, "same.FSN")));
        Assert.Contains("same.FSN", sftp.GetFileList("").Cast<string>());
        Assert.DoesNotContain("same.FSN.tmp", sftp.GetFileList(".").Cast<string>());
        // RemoteDir upload/ puts the file in that subfolder; RemoteDir / fails and keeps the local
        // file.
        Assert.True(new SFTPTest { host = "127.0.0.1", port = 22, user = "sftpuser", passwork = "sftppass", RemoteDir = "upload/" }.UploadFile(LocalFile(dir, "dir.FSN", "in upload"), true));
        Assert.Equal("in upload", File.ReadAllText("/home/sftpuser/upload/dir.FSN"));
        Assert.False(new SFTPTest { host = "127.0.0.1", port = 22, user = "sftpuser", passwork = "sftppass", RemoteDir = "/" }.UploadFile(LocalFile(dir, "root.FSN", "x"), true));
        Assert.True(File.Exists(Path.Combine(dir, "root.FSN")));
        // A wrong password and a closed port both make IsCanConnect return false.
        Assert.False(new SFTPTest { host = "127.0.0.1", port = 22, user = "sftpuser", passwork = "wrong" }.IsCanConnect());
        Assert.False(new SFTPTest { host = "127.0.0.1", port = 2, user = "sftpuser", passwork = "sftppass" }.IsCanConnect());
    }

    [Fact]
    public void SftpWithAPuttyKeyUploadsSeveralFiles()
    {
        string dir = Notes.TempDir();
        var sftp = new SFTPTest { host = "127.0.0.1", port = 2222, user = "sftpuser", isKeyAuthentication = true, IdentityFile = "/srv/sftp-test/id_rsa.ppk", RemoteDir = "upload" };
        var files = new List<string> { LocalFile(dir, "k1.FSN", "k1"), LocalFile(dir, "k2.FSN", "k2") };
        Assert.True(sftp.UploadFiles(files, true));
        Assert.All(files, f => Assert.False(File.Exists(f)));
        // Even with false, the existing k2.FSN is replaced, and the listing below holds each name
        // only once.
        Assert.True(sftp.UploadFiles(new List<string> { LocalFile(dir, "k2.FSN", "k2 again") }, false));
        Assert.Equal(new[] { "k1.FSN", "k2.FSN" }, sftp.GetFileList("upload").Cast<string>().Where(n => n.StartsWith("k")).OrderBy(n => n));
        Assert.Equal("k2 again", File.ReadAllText("/home/sftpuser/upload/k2.FSN"));
    }

    [Fact]
    public void SftpUploadFilesFailsAndKeepsTheFilesWhenItCannotLogIn()
    {
        var files = new List<string> { LocalFile(Notes.TempDir(), "w1.FSN", "w1") };
        Assert.False(new SFTPTest { host = "127.0.0.1", port = 2222, user = "sftpuser", passwork = "wrong" }.UploadFiles(files, true));
        Assert.False(new SFTPTest { host = "127.0.0.1", port = 2, user = "sftpuser", passwork = "sftppass" }.UploadFiles(files, true));
        // Unlike the SFTPTest calls, SFTPHelper.Connect throws on the closed port.
        Assert.ThrowsAny<Exception>(() => new SFTPHelper(new SshConnectionInfo { Host = "127.0.0.1", User = "sftpuser", Pass = "sftppass", Port = 2 }).Connect());
        Assert.True(File.Exists(files[0]));
        Assert.False(File.Exists("/home/sftpuser/w1.FSN"));
    }
}
