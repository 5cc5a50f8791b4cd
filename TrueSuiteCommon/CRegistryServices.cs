using Microsoft.Win32;

namespace TrueSuite.TBAUtilities
{
    public enum eRegistryKey
    {
        RegistryClassesRoot,
        RegistryCurrentUser,
        RegistryLocalMachine
    }

    /// <summary>
    /// Reads values from the registry.
    /// </summary>
    public class CRegistryServices
    {
        /// <summary>
        /// The value as a string, or null where the key or the value is missing.
        /// </summary>
        public string GetValue(int hive, string subKey, string valueName)
        {
            RegistryKey root;
            switch ((eRegistryKey)hive)
            {
                case eRegistryKey.RegistryClassesRoot:
                    root = Registry.ClassesRoot;
                    break;
                case eRegistryKey.RegistryCurrentUser:
                    root = Registry.CurrentUser;
                    break;
                default:
                    root = Registry.LocalMachine;
                    break;
            }
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                object value = (key == null) ? null : key.GetValue(valueName);
                return (value == null) ? null : value.ToString();
            }
        }
    }
}
