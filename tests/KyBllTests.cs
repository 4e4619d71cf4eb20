/*
 * Checks that passwords survive a DES round trip and that MySetting keeps ini values per section.
 * The assembly attribute runs every test class one at a time, which the shared database and files
 * in the other test files rely on.
 */
using System.IO;
using KyBll;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class KyBllTests
{
    [Fact]
    public void EncryptedPasswordDecryptsBackAndPlainTextStaysAsItIs()
    {
        string secret = MyEncrypt.EncryptDES("ftp密码1", "CHANGEME");
        Assert.NotEqual("ftp密码1", secret);
        Assert.Equal("ftp密码1", MyEncrypt.DecryptDES(secret, "CHANGEME"));
        // Empty input and text that isn't ciphertext are returned unchanged instead of raising an
        // error.
        Assert.Equal("", MyEncrypt.DecryptDES("", "CHANGEME"));
        Assert.Equal("not-encrypted", MyEncrypt.DecryptDES("not-encrypted", "CHANGEME"));
    }

    [Fact]
    public void SettingWrittenToConfigIniIsReadBackFromItsSection()
    {
        // A config path in a new random folder means the first read finds no value and returns "".
        MySetting.userConfig = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini");
        Assert.Equal("", MySetting.GetProgramString("SystemUser", true));
        MySetting.SetProgramString("SystemUser", "alice", true);
        MySetting.SetProgramValue("ReStart", 1, true);
        // Writing the same key again replaces its value, and the int written for ReStart reads
        // back as "1".
        MySetting.SetProgramString("SystemUser", "bob", true);
        Assert.Equal("bob", MySetting.GetProgramString("SystemUser", true));
        Assert.Equal("1", MySetting.GetProgramString("ReStart", true));
        // The bool picks the section, so the same key read from the other section is empty.
        Assert.Equal("", MySetting.GetProgramString("SystemUser", false));
    }
}
