/*
 * Reads and writes key=value settings in the INI file named by userConfig. Each call reads the
 * whole file, and each write rewrites all of it. The get and set methods both locate the key with
 * Find inside the [Program] or [Setting] section, as chosen by the flag. A missing file reads as
 * empty, and a missing key or section is added when written.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KyBll
{
    /// <summary>
    /// 程序设置, 存在 userConfig 指向的 INI 文件: program 为 true 时在 [Program] 节, 否则在 [Setting] 节
    /// </summary>
    public class MySetting
    {
        public static string userConfig = "config.ini";

        public static string GetProgramString(string key, bool program)
        {
            List<string> lines = ReadLines();
            int index = Find(lines, Section(program), key);
            // The value is everything after the first '=', trimmed, so "a = b=c" gives "b=c". A
            // missing file, section or key gives "".
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public static void SetProgramString(string key, string value, bool program)
        {
            List<string> lines = ReadLines();
            string section = Section(program);
            int index = Find(lines, section, key);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                int head = lines.FindIndex(l => l.Trim() == section);
                if (head < 0)
                {
                    lines.Add(section);
                    head = lines.Count - 1;
                }
                // A new key goes directly under the section header, so it becomes the first entry
                // of that section.
                lines.Insert(head + 1, key + "=" + value);
            }
            string dir = Path.GetDirectoryName(userConfig);
            // A bare file name such as the default has an empty directory name, which
            // CreateDirectory would reject.
            if (dir != "")
                Directory.CreateDirectory(dir);
            File.WriteAllLines(userConfig, lines);
        }

        public static void SetProgramValue(string key, int value, bool program)
        {
            SetProgramString(key, value.ToString(), program);
        }

        private static string Section(bool program)
        {
            return program ? "[Program]" : "[Setting]";
        }

        private static List<string> ReadLines()
        {
            return new List<string>(File.Exists(userConfig) ? File.ReadAllLines(userConfig) : new string[0]);
        }

        //节内 key= 所在行, 没有时为 -1
        private static int Find(List<string> lines, string section, string key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Every line starting with "[" switches the section. Keys above the first header
                // never match, and section and key comparisons are case-sensitive.
                if (line.StartsWith("["))
                    inSection = line == section;
                else if (inSection && line.IndexOf('=') > 0 && line.Substring(0, line.IndexOf('=')).Trim() == key)
                    return i;
            }
            return -1;
        }
    }
}
