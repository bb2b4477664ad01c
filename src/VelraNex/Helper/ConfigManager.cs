/*
 * Reads the appSettings entry whose name is the enum member's text, for example SentryDsn. An
 * absent entry gives null.
 */
using System.Configuration;

namespace VelraNex.Helper
{
    /// <summary>
    /// App.config의 appSettings 값 읽기
    /// </summary>
    public static class ConfigManager
    {
        public enum AppSettingKey
        {
            SentryDsn
        }

        public static string GetValue(AppSettingKey key)
        {
            return ConfigurationManager.AppSettings[key.ToString()];
        }
    }
}
