/*
 * Wraps a setting value with a Configured flag, so a value that was never set can be told apart
 * from one set on purpose to null, zero or false.
 */
namespace OutlookAddIn1.Settings
{
    public class SettingValue<T>
    {
        public T Value { get; private set; }
        public bool Configured { get; private set; }

        public SettingValue()
        {
            Configured = false;
        }
        public SettingValue(T value)
        {
            Value = value;
            Configured = true;
        }

        public override string ToString()
        {
            return "{ Configured: " + Configured + ", Value: " + Value + " }";
        }
    }
}
