using System;

namespace E_ClientCS.Config
{
    /// <summary>
    /// One setting of ConfigManager: the key, its value as text and the name of the value's type.
    /// XmlSerializer writes and reads it, so it keeps a parameterless constructor and public
    /// read/write properties.
    /// </summary>
    [Serializable]
    public class ConfigKeyItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }

        public ConfigKeyItem()
        {
        }
    }
}
