/*
 * Reads and writes single values in an INI file whose path is fixed at construction. Every call
 * scans all lines, comparing section and key names case-insensitively. ReadInt builds on
 * ReadString. WriteInt replaces the first matching key line, or inserts the key after the last
 * non-blank line of its section. If the section is missing, it is appended at the end. Each write
 * rewrites the whole file.
 */
namespace ZaltaZo
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// INI 文件读写: [节] 下的 键=值, 直接读写所给的文件
    /// </summary>
    internal class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            if (!File.Exists(path))
            {
                return defaultValue;
            }
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // A header needs both brackets; a line such as "[a" is not treated as one.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }

        public int ReadInt(string section, string key, int defaultValue)
        {
            int value;
            // A missing key reads as "", which fails TryParse, so defaultValue comes back; a
            // non-integer text does the same.
            return int.TryParse(ReadString(section, key, ""), out value) ? value : defaultValue;
        }

        public void WriteInt(string section, string key, int value)
        {
            List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines);
                    return;
                }
                // Tracks the last non-blank line of the section, counting its header, so a blank
                // separator stays below the new key. For example, "[s]", "a=1", "", "[t]" gives
                // sectionEnd 1, and the key is inserted at index 2.
                if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Length > 0)
                {
                    sectionEnd = i;
                }
            }
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count - 1;
            }
            lines.Insert(sectionEnd + 1, key + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }
}
