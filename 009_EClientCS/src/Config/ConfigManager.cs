using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System;
using System.Windows;

namespace E_ClientCS.Config
{
    /// <summary>
    /// Keeps settings as string key/value pairs with a type tag, in the XML file at _configPath.
    /// Binary serialization carries only the items.
    /// </summary>
    [Serializable]
    public class ConfigManager : ISerializable
    {
        protected string _configPath;

        [XmlElement("Settings")]
        protected List<ConfigKeyItem> _Items;

        public event RoutedEventHandler Saving;
        public event RoutedEventHandler Saved;

        public event RoutedEventHandler Loading;
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Builds a new array on each call, so adding or removing entries in it leaves the stored
        /// list unchanged.
        /// </summary>
        public ConfigKeyItem[] Items { get { return _Items.ToArray(); } }

        public ConfigManager(string Path)
        {
            _configPath = Path;
            _Items = new List<ConfigKeyItem>();
        }

        protected ConfigManager(SerializationInfo info, StreamingContext context)
        {
            // The path is not serialized, so a deserialized instance starts without one.
            _configPath = null;
            _Items = new List<ConfigKeyItem>();

            ConfigKeyItem[] Items = (ConfigKeyItem[])info.GetValue("Items", typeof(ConfigKeyItem[]));
            _Items.AddRange(Items);
        }

        /// <summary>
        /// Appends the file's entries to the current list without clearing it. Loading twice
        /// duplicates keys, and IndexOf then finds only the first.
        /// </summary>
        public void Load()
        {
            if (Loading != null)
                Loading(this, new RoutedEventArgs());

            // The serializer is built for List<ConfigKeyItem>, so the file's root must match that
            // list type.
            XmlSerializer xmlSerializer = new XmlSerializer(_Items.GetType());
            TextReader reader = null;
            Object obj = null;

            // Any read or parse failure, including a missing file, leaves the items unchanged and
            // still raises Loaded.
            try
            {
                reader = new StreamReader(_configPath);
                using (reader)
                {
                    obj = xmlSerializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch // ignore exception, could be the file does not exist...
            {
            }

            if (obj != null)
                _Items.AddRange((List<ConfigKeyItem>)obj);

            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Rewrites the whole file from the list. Write failures show a message box instead of
        /// throwing, and Saved fires whether or not the write succeeded.
        /// </summary>
        public void Save()
        {
            if (Saving != null)
                Saving(this, new RoutedEventArgs());
            
            XmlSerializer xmlSerializer = new XmlSerializer(_Items.GetType());

            try
            {
                using (TextWriter writer = new StreamWriter(_configPath))
                {
                    xmlSerializer.Serialize(writer, _Items);
                    writer.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Critical permission error. Cannot write to 'program.cfg'. " +
                                "Please add 'Write' permissions to \"%programdata%\\Belbetor\\PrimeVue\" for your user, " +
                                "or call: 1-800-555-0100 to resolve this issue.",
                                "Error: Unauthorized Access Exception");
            }
            catch (Exception e)
            {
                MessageBox.Show("Unknown error trying to write to 'program.cfg'. " +
                                "Please add 'Write' permissions to \"%programdata%\\Belbetor\\PrimeVue\" for your user, " +
                                "check for adequate hard drive space or call: 1-800-555-0100 to resolve this issue. \n\n" +
                                "Message: " + e.Message,
                                "Error: Unknown Exception");
            }
            if (Saved != null)
                Saved(this, new RoutedEventArgs());

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stored under "Items", the name the protected constructor reads back.
            info.AddValue("Items", Items, typeof(ConfigKeyItem[]));
        }

        /// <summary>
        /// Gets the index of a specific Config Key, or -1 if an Item with this Key
        /// does not exist
        /// </summary>
        /// <param name="Key">The key of the ConfigItem</param>
        protected int IndexOf(string Key)
        {
            // Linear scan with ordinal, case-sensitive comparison. The first match wins.
            for (int i = 0; i < _Items.Count; i++)
                if (_Items[i].Key == Key)
                    return i;
            return -1;
        }

        /// <summary>
        /// A null Value removes the key. Otherwise it adds a new entry or overwrites the value of
        /// an existing one. The type tag is set only when the key is first added: UpdateItem("A",
        /// 1) then UpdateItem("A", "x") leaves Type "int" with Value "x".
        /// </summary>
        private void UpdateItem(string Key, object Value, string Type)
        {
            int x = IndexOf(Key);

            if (Value != null)
            {
                if (x == -1)
                {
                    _Items.Add(new ConfigKeyItem()
                    {
                        Key = Key,
                        Value = Value.ToString(),
                        Type = Type
                    });
                }
                else
                {
                    // ToString uses the current culture, so a double such as 1.5 can be stored as
                    // "1,5".
                    _Items[x].Value = Value.ToString();
                }
            }
            else
            {
                if (x != -1)
                    _Items.RemoveAt(x);
            }
        }

        /// <summary>
        /// This method will serialze the object as a string and store it in the
        /// value part of the key.
        /// </summary>
        public void UpdateItem(string Key, Object Value)
        {
            // The tag is the full CLR name, e.g. "System.Int32", not the "int" written by the
            // typed overload.
            UpdateItem(Key, Value, Value == null ? null : Value.GetType().FullName);
        }

        /// <summary>
        /// Updates an existing key, or adds a new key in the Items list, and encodes its
        /// value as a Boolean.
        /// </summary>
        /// <param name="Key">The key to add or modify.</param>
        /// <param name="Value">The value to assign to the key.</param>
        public void UpdateItem(string Key, bool Value)
        {
            UpdateItem(Key, (object)Value, "Boolean");
        }

        /// <summary>
        /// Updates an existing key, or adds a new key in the Items list, and encodes its
        /// value as a String.
        /// </summary>
        /// <param name="Key">The key to add or modify.</param>
        /// <param name="Value">The value to assign to the key.</param>
        public void UpdateItem(string Key, string Value)
        {
            // A null string takes the removal path and deletes the key.
            UpdateItem(Key, (object)Value, "String");
        }

        /// <summary>
        /// Updates an existing key, or adds a new key in the Items list, and encodes its
        /// value as an Integer.
        /// </summary>
        /// <param name="Key">The key to add or modify.</param>
        /// <param name="Value">The value to assign to the key.</param>
        public void UpdateItem(string Key, int Value)
        {
            UpdateItem(Key, (object)Value, "int");
        }

        /// <summary>
        /// Updates an existing key, or adds a new key in the Items list, and encodes its
        /// value as a Real number.
        /// </summary>
        /// <param name="Key">The key to add or modify.</param>
        /// <param name="Value">The value to assign to the key.</param>
        public void UpdateItem(string Key, double Value)
        {
            UpdateItem(Key, (object)Value, "Double");
        }

        /// <summary>
        /// Returns the stored value of a specific Configuration Item. If the Item isn't
        /// found null will be returned.
        /// </summary>
        /// <param name="Key">The key of the config entry to look for. (ex.: "TransitionType")</param>
        /// <returns>Null if the item isn't found in the Current Config Manager, or the stored value.</returns>
        public object GetItem(string Key)
        {
            return GetItem(Key, null);
        }

        /// <summary>
        /// Returns the stored value of a specific Configuration Item. If the Item isn't
        /// found the default return value will be sent back.
        /// </summary>
        /// <param name="Key">The key of the config entry to look for. (ex.: "TransitionType")</param>
        /// <param name="DefaultValue">Object to return if the Key can't be located in the XML structure.</param>
        /// <returns>DefaultValue if the item isn't found in the Current Config Manager, or the stored value.</returns>
        public object GetItem(string Key, object DefaultValue)
        {
            int x = IndexOf(Key);

            if (x != -1)
            {
                // Returns the stored string as it is, not converted according to its type tag.
                DefaultValue = _Items[x].Value;
            }

            return DefaultValue;
        }
    }
}
