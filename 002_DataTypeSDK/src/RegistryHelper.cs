using Microsoft.Win32;

namespace DataTypeSDK
{
    /// <summary>
    /// Reads and writes string values and subkeys under a given root key.
    /// </summary>
    class RegistryHelper
    {
        /// <summary>
        /// 读取注册表数据
        /// </summary>
        /// <param name="root">根键</param>
        /// <param name="subkey">子键</param>
        /// <param name="name">名称</param>
        /// <returns>值</returns>
        public string GetRegistryData(RegistryKey root, string subkey, string name)
        {
            // A missing subkey or value gives an empty string.
            string value = "";
            RegistryKey aimdir = root.OpenSubKey(subkey);
            if (aimdir != null)
            {
                object data = aimdir.GetValue(name);
                if (data != null)
                {
                    value = data.ToString();
                }
                aimdir.Close();
            }
            return value;
        }
        /// <summary>
        /// 写入注册表数据
        /// </summary>
        /// <param name="root">根键</param>
        /// <param name="subkey">子键</param>
        /// <param name="name">名称</param>
        /// <param name="value">值</param>
        public void SetRegistryData(RegistryKey root, string subkey, string name, string value)
        {
            // CreateSubKey opens the key if it exists or creates the whole path. The value is
            // stored as a string.
            RegistryKey aimdir = root.CreateSubKey(subkey);
            aimdir.SetValue(name, value);
            aimdir.Close();

        }

        /// <summary>
        /// 删除指定的注册表
        /// </summary>
        public void DeleteRegist(RegistryKey root, string subkey, string name)
        {
            // name is the name of a subkey, not a value. A match removes that subkey with
            // everything under it; a missing subkey leaves nothing to delete.
            RegistryKey aimdir = root.OpenSubKey(subkey, true);
            if (aimdir == null)
                return;
            string[] regName = aimdir.GetSubKeyNames();
            foreach (string na in regName)
            {
                if (string.Equals(na, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    aimdir.DeleteSubKeyTree(name);
                }
            }
            aimdir.Close();

        }
        /// <summary>
        /// 指定注册表是否存在
        /// </summary>
        public bool IsRegistryExist(RegistryKey root, string subkey, string name)
        {
            bool result = false;
            RegistryKey aimdir = root.OpenSubKey(subkey);
            if (aimdir == null)
                return result;
            // Checks subkey names, not value names, ignoring case as the Windows registry does.
            string[] regName = aimdir.GetSubKeyNames();
            foreach (string na in regName)
            {
                if (string.Equals(na, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                    return result;
                }
            }
            return result;
        }
    }
}
