/*
 * Reads an INI file into ordered sections and key/value entries while keeping every comment, blank
 * line and unparsed line, so the file can be edited and written back close to how it was read. The
 * constructor parses the whole file at once. Text that comes before a section header or key line
 * is gathered and attached to that header or entry, and text after the last entry is kept
 * separately. IniSection keeps its entries in file order and allows repeated keys, and KeyValue
 * keeps parallel lists of values and their leading comments. Save walks the same structure back
 * out and rewrites every stored newline to the writer's NewLine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace S4Launcher
{
    public class SwatIniFile
    {
        /// <summary>
        /// Latin-1 maps each byte to exactly one char and back, so bytes outside ASCII survive a
        /// read and a save unchanged.
        /// </summary>
        private static readonly Encoding ENCODING = Encoding.GetEncoding("iso-8859-1");

        public string Path { get; }

        /// <summary>
        /// sectionKeys and sections are parallel lists: index i of one names the section at index i
        /// of the other, so both are always appended together and in file order.
        /// </summary>
        private readonly List<string> sectionKeys = new List<string>();
        private readonly List<IniSection> sections = new List<IniSection>();
        /// <summary>
        /// Holds the text after the last header or entry, with "\n" endings. When the file ends in
        /// a newline it holds one extra "\n", which Save strips again.
        /// </summary>
        private string eofComment = "";

        public SwatIniFile(string file)
        {
            Path = file;
            using (var sr = new StreamReader(file, ENCODING))
            {
                IniSection section = null;

                string lastNewline = null;
                string comment = "";

                // Each pass reads one line by hand instead of with ReadLine, so that the code can
                // tell whether the file ended with a line terminator.
                while (true)
                {
                    string line = null;

                    string newline = null;

                    // Reads up to and including one terminator, which may be "\r\n", a lone "\r"
                    // or "\n". line stays null only when no character at all was left.
                    for (int cr; (cr = sr.Read()) != -1;)
                    {
                        if (line == null)
                            line = "";

                        var c = (char)cr;

                        if (c == '\r')
                        {
                            newline = "\r";

                            // Peek only consumes the '\n' of a "\r\n" pair, so a lone "\r" never
                            // swallows the first character of the next line.
                            if (sr.Peek() == '\n')
                            {
                                sr.Read();
                                newline += "\n";
                            }
                            break;
                        }
                        if (c == '\n')
                        {
                            newline = "\n";
                            break;
                        }

                        line += c;
                    }

                    // A file ending in a newline yields one extra empty line here, because
                    // lastNewline records that the previous line was terminated. The next pass
                    // then sees a null line with lastNewline now null and stops. For example,
                    // "[A]\nk=v\n" gives the lines "[A]", "k=v" and "", so eofComment ends up as
                    // "\n".
                    if (line == null && lastNewline != null)
                    {
                        line = "";
                    }

                    lastNewline = newline;

                    if (line == null)
                        break;

                    if (line.Length == 0)
                    {
                        // empty lines above comments are part of comment
                        comment += "\n";
                        continue;
                    }
                    if (line[0] == ';')
                    {
                        // comments
                        comment += line + "\n";
                        continue;
                    }
                    // Brackets are required at both ends, so "[A] ;x" is not a header. It has no
                    // '=' either, so it is kept as comment text.
                    if (line[0] == '[' && line[^1] == ']')
                    {
                        // new section
                        string key = line[1..^1];
                        // Section names compare case-sensitively, so "[a]" and "[A]" are both
                        // accepted as distinct sections.
                        if (sectionKeys.Contains(key))
                        {
                            throw new FileFormatException($"Duplicate section {key}");
                        }
                        section = new IniSection(key, comment);
                        comment = "";
                        sectionKeys.Add(key);
                        sections.Add(section);
                        continue;
                    }
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Nothing
                    // is trimmed, so spaces around '=' stay part of the key and value.
                    int separator = line.IndexOf('=');
                    if (separator != -1)
                    {
                        // Every key line gets its own KeyValue even when the key repeats, which is
                        // how repeated keys are kept in order. The pending comment is consumed by
                        // this entry.
                        section.Add(new KeyValue(section, line[..separator], line[(separator + 1)..], comment));
                        comment = "";
                    }
                    else
                    {
                        // Lines that are neither blank, a ';' comment, a header nor key=value are
                        // kept verbatim as comment text for whatever comes next.
                        comment += line + "\n";
                    }
                }
                eofComment = comment;
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing, so callers must check the result
        /// before using the section.
        /// </summary>
        public IniSection this[string key]
        {
            get
            {
                int index = sectionKeys.IndexOf(key);
                return (index != -1) ? sections[index] : null;
            }
        }

        /// <summary>
        /// The new section is appended after all existing ones. The default "\r\n" comment is
        /// written as one newline, which leaves a blank line between the previous section's last
        /// entry and this header.
        /// </summary>
        public IniSection NewSection(string key, string comment = "\r\n")
        {
            if (sectionKeys.Contains(key))
            {
                throw new ArgumentException($"Duplicate section {key}");
            }
            IniSection section = new IniSection(key, comment);
            sectionKeys.Add(key);
            sections.Add(section);
            return section;
        }

        public void Save(string file = null, string newLine = null)
        {
            // With no file given, the data is written back to the path it was read from.
            if (file == null) file = Path;
            using var sw = new StreamWriter(file, false, ENCODING);
            // A null newLine makes the writer fall back to the platform default newline.
            sw.NewLine = newLine;
            Save(sw);
        }

        public string SaveString(string newLine = null)
        {
            using var sw = new StringWriter();
            sw.NewLine = newLine;
            Save(sw);
            return sw.ToString();
        }

        /// <summary>
        /// Header and key lines are written without their terminator; the line break is written
        /// just before the next line instead. Output therefore ends with a newline only when
        /// eofComment supplies one.
        /// </summary>
        public void Save(TextWriter textWriter)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                if (i > 0)
                    textWriter.WriteLine();

                IniSection section = sections[i];

                // Stored comments may mix "\r\n", "\r" and "\n". Collapsing them all to "\n" first
                // and then to NewLine gives one consistent ending, so "; a\r\n" with NewLine "\n"
                // becomes "; a\n".
                if (section.Comment != "")
                    textWriter.Write(section.Comment.Replace("\r\n","\n").Replace("\r","\n").Replace("\n", textWriter.NewLine));
                textWriter.Write("[" + section.Name + "]");
                foreach (KeyValue kv in section)
                {
                    // values and comments are indexed together, so each value goes on its own
                    // "Key=value" line preceded by its own comment.
                    for (int valueIndex = 0; valueIndex < kv.values.Count; ++valueIndex)
                    {
                        textWriter.WriteLine();
                        if (kv.comments[valueIndex] != "")
                            textWriter.Write(kv.comments[valueIndex].Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", textWriter.NewLine));
                        textWriter.Write(kv.Key + "=" + kv.values[valueIndex]);
                    }
                }
            }
            if (eofComment != "")
            {
                // Each comment line holds its own newline, and the line before it ends here.
                if (sections.Count > 0)
                    textWriter.WriteLine();
                // [..^1] drops the final "\n" because the WriteLine above already ended the
                // previous line. For the "[A]\nk=v\n" example, eofComment "\n" adds nothing more,
                // so the file saves back identically.
                textWriter.Write(eofComment[..^1].Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", textWriter.NewLine));
            }
        }
    }

    /// <summary>
    /// Entries stay in file order and a key may repeat, each repeat being its own KeyValue.
    /// Enumeration yields them in that order, which is the order Save writes.
    /// </summary>
    public class IniSection : IEnumerable<KeyValue>
    {
        public string Name { get; }
        public string Comment { get; set; }

        private readonly List<KeyValue> values = new List<KeyValue>();

        public IniSection(string name, string comment)
        {
            this.Name = name;
            this.Comment = comment;
        }

        internal void Add(KeyValue kv)
        {
            values.Add(kv);
        }

        /// <summary>
        /// Returns the positions of every entry whose key matches exactly and case-sensitively, in
        /// ascending order. An empty array means the key is absent.
        /// </summary>
        internal int[] IndexOf(string key)
        {
            List<int> retVal = new List<int>();
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i].Key.Equals(key))
                    retVal.Add(i);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// The getter returns null when the key is missing. Both the getter and the setter throw
        /// when the key appears more than once, so repeated keys must go through Get and the array
        /// Set. The getter returns the raw first value, quotes included, unlike KeyValue.Value.
        /// </summary>
        public string this[string key]
        {
            get
            {
                int[] idxs = IndexOf(key);
                if (idxs.Length == 0)
                    return null;
                if (idxs.Length > 1)
                    throw new ArgumentException("Key contains multiple values");
                return values[idxs[0]].values[0];
            }

            set
            {
                int[] idxs = IndexOf(key);
                if (idxs.Length == 0)
                {
                    // A missing key is appended at the end of the section with no comment.
                    Add(new KeyValue(this, key, value));
                }
                else if (idxs.Length == 1)
                {
                    values[idxs[0]].values[0] = value;
                }
                else
                {
                    throw new ArgumentException("Key contains multiple values");
                }
            }
        }

        /// <summary>
        /// Returns the first value of each matching entry in file order, or an empty array when the
        /// key is absent.
        /// </summary>
        public string[] Get(string key)
        {
            int[] idxs = IndexOf(key);
            string[] retVal = new string[idxs.Length];
            for (int idx = 0; idx < idxs.Length; ++idx)
               retVal[idx] = values[idxs[idx]].values[0];

            return retVal;
        }

        public void Set(string key, string value)
        {
            var idxs = IndexOf(key);
            if (idxs.Length == 0)
            {
                Add(key, value);
            }
            else if (idxs.Length == 1)
            {
                values[idxs[0]].values[0] = value;
            }
            else if (idxs.Length > 1)
            {
                throw new ArgumentException("Key contains multiple values");
            }
        }

        /// <summary>
        /// Overwrites the existing entries in order, appends extra values at the end of the
        /// section, and deletes surplus entries. For example, with a key present three times and
        /// values {"x"}, the first entry becomes "x", then the entry at idxs[2] is removed, then
        /// the one at idxs[1].
        /// </summary>
        public void Set(string key, string [] values)
        {
            var idxs = IndexOf(key);
            for (var valuesIdx = 0; valuesIdx < values.Length; ++valuesIdx)
            {
                if (valuesIdx < idxs.Length)
                {
                    this.values[idxs[valuesIdx]].values[0] = values[valuesIdx];
                }
                else
                {
                    this.Add(key, values[valuesIdx]);
                }
            }

            if (values.Length < idxs.Length)
            {
                // Got fewer values than we have matching keys, remove extraneous
                for (int idxsIdx = idxs.Length - 1; idxsIdx >= values.Length; --idxsIdx)
                {
                    // Removing from the highest stored index down keeps the lower stored indices
                    // valid while the list shrinks.
                    this.values.RemoveAt(idxs[idxsIdx]);
                }
            }
        }

        public void Add(string key, string value)
        {
            Add(new KeyValue(this, key, value));
        }

        public IEnumerator<KeyValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    /// <summary>
    /// One key line of a section. The constructor always stores a first value, so values[0] exists
    /// for every instance.
    /// </summary>
    public class KeyValue
    {
        public IniSection Section { get; }
        public string Key { get; }
        /// <summary>
        /// Strips every leading and trailing '"' when the first value starts with one, so "\"abc\""
        /// reads as abc. Only the first value is considered.
        /// </summary>
        public string Value
        {
            get
            {
                string val = values[0];
                return (val.Length > 0 && val[0] == '"') ? val.Trim('"') : val;
            }
        }

        /// <summary>
        /// values and comments always grow together, in the constructor and in Add, which Save
        /// relies on when it reads the comment at each value's position.
        /// </summary>
        internal readonly List<string> values = new List<string>();
        internal readonly List<string> comments = new List<string>();

        public KeyValue(IniSection section, string key, string value, string comment = "")
        {
            this.Section = section;
            this.Key = key;
            this.values.Add(value);
            this.comments.Add(comment);
        }

        internal void Add(string value, string comment = "")
        {
            this.values.Add(value);
            this.comments.Add(comment);
        }
    }
}
