using System.Configuration;

namespace KyBll
{
    /// <summary>
    /// Properties.Settings.Default.Save() 写入的 user.config 路径
    /// </summary>
    public class ClientConfigPaths
    {
        public string GetUserConfigFilePath()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
        }
    }
}
