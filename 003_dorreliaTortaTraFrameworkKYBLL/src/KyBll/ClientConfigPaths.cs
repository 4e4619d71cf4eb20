/*
 * Returns the path of the per-user config file that application settings are saved to. It prefers
 * the path that Mono's settings provider computes, found by reflection, and otherwise asks the
 * configuration manager for the roaming-and-local user file.
 */
using System.Configuration;
using System.Reflection;

namespace KyBll
{
    /// <summary>
    /// Properties.Settings.Default.Save() 写入的 user.config 路径
    /// </summary>
    public class ClientConfigPaths
    {
        public string GetUserConfigFilePath()
        {
            // Mono 的设置提供程序把 user.config 写在它自己算出的路径, 与 OpenExeConfiguration 给出的不同
            PropertyInfo monoPath = typeof(LocalFileSettingsProvider).Assembly.GetType("System.Configuration.CustomizableFileSettingsProvider")?
                .GetProperty("UserLocalFullPath", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // This is non-null only where Mono's type and property exist; elsewhere GetType gives
            // null and the ?. stops the lookup.
            if (monoPath != null)
                return (string)monoPath.GetValue(null);
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
        }
    }
}
