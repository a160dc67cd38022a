/*
 * Writes single key/value pairs into an INI-format text file by reading all lines, editing them in
 * memory and rewriting the whole file. Section headers and keys are matched case-insensitively,
 * ignoring surrounding whitespace.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RALLAREN.Core.Widgets.Win32Helper
{
    /// <summary>
    /// INI文件读写
    /// </summary>
    public class IniFiles
    {
        private readonly string _fileName;

        public IniFiles(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// 写入键值，文件或节不存在时创建
        /// </summary>
        public void WriteString(string section, string key, string value)
        {
            // A missing file is treated as empty and is created by the final write.
            List<string> lines = File.Exists(_fileName) ? new List<string>(File.ReadAllLines(_fileName)) : new List<string>();
            int sectionIndex = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            // An unknown section is appended at the end of the file together with its first key.
            if (sectionIndex < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int i = sectionIndex + 1;
                // Scans only up to the next line starting with "[", so keys in later sections are
                // never touched; comment lines such as ";k=v" do not match because their name part
                // keeps the ";".
                for (; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    string[] pair = lines[i].Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The stored name takes the casing passed in, even if the old line used
                        // another casing.
                        lines[i] = key + "=" + value;
                        break;
                    }
                }
                // After a match the loop breaks on a non-header line, so nothing is inserted;
                // otherwise i is the next header or the end. Example: "[a]", "x=1", "[b]" with key
                // y inserts "y=2" at index 2, just before "[b]".
                if (i == lines.Count || lines[i].TrimStart().StartsWith("["))
                {
                    lines.Insert(i, key + "=" + value);
                }
            }
            // Rewrites the entire file, including lines that were not changed.
            File.WriteAllLines(_fileName, lines);
        }
    }
}
