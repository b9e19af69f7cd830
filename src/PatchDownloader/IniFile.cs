/*
 * Parses a profile file once, in the constructor, into a two-level dictionary of sections and
 * keys, both matched ordinal-ignoring-case. After that, the indexer only looks values up. Key
 * lines that come before the first section header are dropped.
 */
namespace IniFile {
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Reads a Windows-style profile file: [section] lines and key=value lines,
    /// names matched without regard to case; lines starting with ';' are comments.
    /// </summary>
    public class IniFile {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path) {
            Dictionary<string, string> section = null;
            // File.ReadAllLines reads the whole file at once and throws if it is missing.
            foreach (string rawLine in File.ReadAllLines(path)) {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";")) {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header, such as [Main] after [main], reopens the existing
                    // section, so its keys merge into it.
                    if (!sections.TryGetValue(name, out section)) {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = section;
                    }
                    continue;
                }
                int equals = line.IndexOf('=');
                // equals > 0 skips lines without '=' and lines with an empty key, such as "=x".
                if (section != null && equals > 0) {
                    string key = line.Substring(0, equals).Trim();
                    // The first occurrence wins: "a=1" followed by "A=2" keeps "1".
                    if (!section.ContainsKey(key)) {
                        // The value is everything after the first '=', so "url=x=y" gives "x=y".
                        section[key] = line.Substring(equals + 1).Trim();
                    }
                }
            }
        }

        /// <summary>The value of key in section, or null when either is missing.</summary>
        public string this[string section, string key] {
            get {
                Dictionary<string, string> values;
                string value;
                // A null section or key makes TryGetValue throw instead of returning null.
                if (sections.TryGetValue(section, out values) && values.TryGetValue(key, out value)) {
                    return value;
                }
                return null;
            }
        }
    }
}
