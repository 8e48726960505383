/*
 * Picks a setting's effective value: a configured registry value beats the server value. The
 * string overload also falls back to defaultValue when the server value is null or empty.
 */
namespace OutlookAddIn1.Settings
{
    public class SettingValueManager<T>
    {
        public static string GetValue(string serverValue, SettingValue<string> registrySettingValue, string defaultValue)
        {
            if (registrySettingValue.Configured)
            {
                return registrySettingValue.Value;
            }
            else if (!string.IsNullOrEmpty(serverValue))
            {
                return serverValue;
            }
            return defaultValue;
        }
        public static T GetValue(T serverValue, SettingValue<T> registrySettingValue)
        {
            return registrySettingValue.Configured ? registrySettingValue.Value : serverValue;
        }
    }
}
