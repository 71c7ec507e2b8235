/*
 * Keeps key/value settings in a dictionary and turns them to and from a text format in which each
 * entry is written as <key> = <value>; on its own line. The text constructor parses that format,
 * the edit methods change the dictionary, and Save writes GetAllConfig's output to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tool
{
    public class Config
    {
        private Dictionary<string, string> configList = new Dictionary<string, string>();

        public Config() { }

        public Config(string configText)
        {
            configList = InitConfigFromText(configText);
        }

        public void AddOrModify(string key, string value)
        {
            if (configList.ContainsKey(key))
            {
                // Setting an existing key overwrites its value, so a key never appears twice.
                configList[key] = value;
            }
            else
            {
                configList.Add(key, value);
            }
        }

        public void Delete(string key)
        {
            if (configList.ContainsKey(key))
            {
                configList.Remove(key);
            }
        }

        public bool Contains(string key)
        {
            return configList.ContainsKey(key);
        }

        /// <summary>
        /// A missing key yields "", which cannot be told apart from a stored empty value; use
        /// Contains to check.
        /// </summary>
        public string GetConfig(string key)
        {
            if (configList.ContainsKey(key))
            {
                return configList[key];
            }
            return "";
        }

        public void Save(string fileName)
        {
            // FileMode.Create replaces any existing file of that name.
            FileStream fs = new FileStream(fileName, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.Write(GetAllConfig());
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        public string GetAllConfig()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var config in configList)
            {
                // The key and value are written as they are, so a ';', '<' or '>' inside them
                // would break parsing when the text is read back.
                sb.Append("<" + config.Key + "> = <" + config.Value + ">;\r\n");
            }
            return sb.ToString();
        }

        private Dictionary<string, string> InitConfigFromText(string text)
        {
            Dictionary<string, string> configs = new Dictionary<string, string>();
            // Splitting on ';' leaves the "\r\n" of the previous line at the start of each piece.
            // This is harmless because the search begins at the first '<'.
            foreach (var it in text.Split(';'))
            {
                if (it.Contains("="))
                {
                    // For "<a> = <1>" the positions are 0, 2, 6 and 8, giving the key "a" and the
                    // value "1".
                    int pos11 = it.IndexOf('<');
                    int pos12 = it.IndexOf('>', pos11 + 1);
                    int pos21 = it.IndexOf('<', pos12 + 1);
                    int pos22 = it.IndexOf('>', pos21 + 1);
                    if (pos11 != -1 && pos12 != -1 && pos21 != -1 && pos22 != -1)
                    {
                        string key = it.Substring(pos11 + 1, pos12 - pos11 - 1);
                        string value = it.Substring(pos21 + 1, pos22 - pos21 - 1);
                        // When a key is repeated, its first value wins and later ones are dropped.
                        if (!configs.ContainsKey(key))
                        {
                            configs.Add(key, value);
                        }
                    }
                }
            }
            return configs;
        }
    }
}
