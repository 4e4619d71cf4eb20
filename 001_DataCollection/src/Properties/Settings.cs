/*
 * Extends the generated settings class so that, just before each save, every setting is assigned
 * its own current value again.
 */
using System.Configuration;

namespace DataCollection.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono 保存时把本次没有赋过值的设置写成空值, 所以保存前把每个设置重新赋值一次
            this.SettingsSaving += (sender, e) =>
            {
                foreach (SettingsProperty property in this.Properties)
                    this[property.Name] = this[property.Name];
            };
        }
    }
}
