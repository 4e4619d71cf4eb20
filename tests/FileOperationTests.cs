/*
 * Tests FileOperation helpers for moving, copying, listing, pruning and logging files, and
 * RegistryHelper for writing, reading and deleting values under the current-user registry hive.
 * Every file is created by Touch in a fresh directory from Notes.TempDir. MyLog.LogDir is pointed
 * there before MoveFiles, so the upload log is written under that directory too.
 */
using System;
using System.IO;
using System.Linq;
using DataTypeSDK;
using KyBll;
using Microsoft.Win32;
using Xunit;

public class FileOperationTests
{
    /// <summary>
    /// Creates the folder when it is absent, writes the text and returns the full path.
    /// </summary>
    static string Touch(string dir, string name, string text = "x")
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name), text);
        return Path.Combine(dir, name);
    }

    [Fact]
    public void MovedFilesAreNumberedWhenTheNameIsTaken()
    {
        string dir = Notes.TempDir(), des = Path.Combine(dir, "des");
        MyLog.LogDir = Path.Combine(dir, "log");
        Touch(des, "a.FSN", "old");
        // The destination already holds a.FSN, so the two incoming a.FSN files become a(1) and
        // a(2) in input order, and the second one, "newer", lands in a(2).
        Assert.True(FileOperation.MoveFiles(new[] { Touch(Path.Combine(dir, "s1"), "a.FSN", "new"), Touch(Path.Combine(dir, "s2"), "a.FSN", "newer"), Touch(dir, "b.FSN") }, des, dir));
        Assert.Equal(new[] { "a(1).FSN", "a(2).FSN", "a.FSN", "b.FSN" }, Directory.GetFiles(des).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal("newer", File.ReadAllText(Path.Combine(des, "a(2).FSN")));
        // MoveFiles logs each renamed file as "local,<name>" in log/UploadLog/yyyyMMdd.log.
        Assert.Contains("local,a(1).FSN", File.ReadAllText(Path.Combine(dir, "log", "UploadLog", DateTime.Now.ToString("yyyyMMdd") + ".log")));
        // A missing source file makes MoveFiles return false.
        Assert.False(FileOperation.MoveFiles(new[] { Path.Combine(dir, "missing.FSN") }, des, dir));

        // MoveFile and CopyTo name their clash copies a(0) and b(0), unlike the (1), (2) numbering
        // of MoveFiles; CopyTo keeps the source.
        FileOperation.MoveFile(Touch(dir, "a.FSN"), des);
        FileOperation.CopyTo(Touch(dir, "b.FSN"), des);
        Assert.True(File.Exists(Path.Combine(des, "a(0).FSN")));
        Assert.True(File.Exists(Path.Combine(des, "b(0).FSN")));
        Assert.True(File.Exists(Path.Combine(dir, "b.FSN")));
        // Seven .FSN files are found recursively: six in des plus the copied b.FSN left in dir.
        Assert.Equal(7, new FileOperation().GetAllFileName(dir, "*.FSN").Count);
        Touch(Path.Combine(dir, "Err Files"), "e.FSN");
        Touch(Path.Combine(dir, "backup"), "k.FSN");
        // The count stays 7 although files were added under "Err Files" and "backup", so
        // GetAllFiles leaves those two out.
        Assert.Equal(7, FileOperation.GetAllFiles(dir).Length);
    }

    [Fact]
    public void OldBackupFoldersAreDeletedAndLogsKeepTenFiles()
    {
        string dir = Notes.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "old"));
        Directory.CreateDirectory(Path.Combine(dir, "new"));
        Directory.SetLastWriteTime(Path.Combine(dir, "old"), DateTime.Now.AddDays(-12));
        // The folder dated twelve days back is older than the 10-day limit and is deleted; the new
        // one stays.
        FileOperation.DeleteFolderByDays(dir, 10);
        Assert.Equal(new[] { "new" }, Directory.GetDirectories(dir).Select(Path.GetFileName));

        string logs = Path.Combine(dir, "logs");
        for (int i = 1; i <= 12; i++)
            Touch(logs, "202501" + i.ToString("D2") + ".log");
        // WriteLog adds today's log and trims the folder to ten files by dropping the oldest
        // names, 01 to 03, out of the twelve.
        FileOperation.WriteLog(logs, "采集完成");
        var kept = Enumerable.Range(4, 9).Select(i => "202501" + i.ToString("D2") + ".log").Concat(new[] { DateTime.Now.ToString("yyyyMMdd") + ".log" });
        Assert.Equal(kept, Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n));
        // The log is read with Encoding.Default, the encoding this test expects WriteLog to use.
        Assert.Contains("采集完成", File.ReadAllText(Path.Combine(logs, DateTime.Now.ToString("yyyyMMdd") + ".log"), System.Text.Encoding.Default));
        FileOperation.DeleteFolder(logs);
        Assert.False(Directory.Exists(logs));
        // Spaces and the characters \ / : * ? " < > | are stripped from the file name.
        Assert.Equal("abc.txt", FileOperation.ReplaceBadCharOfFileName("a b:c\\/*?\"<>|.txt"));
    }

    [Fact]
    public void RegistryValuesAreWrittenReadAndDeleted()
    {
        var registry = new RegistryHelper();
        registry.SetRegistryData(Registry.CurrentUser, @"Software\DataCollectionTest\BarsKey", "DiskName", "C:");
        Assert.Equal("C:", registry.GetRegistryData(Registry.CurrentUser, @"Software\DataCollectionTest\BarsKey", "DiskName"));
        // A missing key reads as "" instead of throwing.
        Assert.Equal("", registry.GetRegistryData(Registry.CurrentUser, @"Software\DataCollectionTest\None", "DiskName"));
        Assert.True(registry.IsRegistryExist(Registry.CurrentUser, @"Software\DataCollectionTest", "BarsKey"));
        registry.DeleteRegist(Registry.CurrentUser, @"Software\DataCollectionTest", "BarsKey");
        Assert.False(registry.IsRegistryExist(Registry.CurrentUser, @"Software\DataCollectionTest", "BarsKey"));
        // Deleting under a parent key that doesn't exist is expected not to throw.
        registry.DeleteRegist(Registry.CurrentUser, @"Software\DataCollectionTest\None", "BarsKey");
        Assert.False(registry.IsRegistryExist(Registry.CurrentUser, @"Software\DataCollectionTest\None", "BarsKey"));
    }
}
