/*
 * Loads key=value settings from a text file once, at construction, and answers string and int
 * lookups with defaults supplied by the caller. parseLine is a character state machine: 0 before
 * the key, 1 in the key, 2 after '=' while skipping blanks, 3 in the value, and 4 for a rejected
 * line. A missing file is created empty.
 */
using db_client_new.Settings;
using System;
using System.Collections.Generic;
using System.IO;

namespace db_client_new.Settings
{
    public class FileSettings : ISettings
    {
        private string fileName = "";
        private Dictionary<string, string> set = new Dictionary<string, string>();

        private FileSettings(string fileName) {
            this.fileName = fileName;
            fillSet();
        }

        void fillSet() {
            if (File.Exists(fileName)) {
                using (StreamReader reader = new StreamReader(fileName)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        List<string> l = parseLine(line);
                        if (l != null && l.Count > 0) {
                            if (l.Count == 1) {
                                // A key listed twice in the file takes its last value.
                                set[l[0]] = "";
                            }
                            else if (l.Count == 2) {
                                set[l[0]] = l[1];
                            }
                        }
                    }
                }
            }
            else {
                // A failure to create the file is ignored, leaving the settings empty.
                try { File.Create(fileName).Dispose(); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns the key alone, or the key and value; an empty list means the line is skipped.
        /// Example: "  port=  8080" gives ["port", "8080"], while "name" and "name=" both give
        /// ["name"], stored with value "". A line starting with anything but a letter, blank or
        /// tab, such as "#x" or "=x", is rejected.
        /// </summary>
        List<string> parseLine(string line) {
            if (line == "") return null;
            int state = 0;
            List<string> data = new List<string>();
            string tmp = "";
            for (int i = 0; i < line.Length; i++) {
                char c = line[i];
                if (state == 0) {
                    if (Char.IsLetter(c)) {
                        state = 1;
                        tmp += c;
                    }
                    else if (c == ' ' || c == '\t') { }
                    else {
                        //bad
                        state = 4;
                        break;
                    }
                }
                else if (state == 1) {
                    if (c == '=') {
                        state = 2;
                        data.Add(tmp);
                        tmp = "";
                    }
                    else {
                        // Every character up to '=' joins the key, so "port = 1" gives the key
                        // "port " with a trailing space.
                        tmp += c;
                    }
                }
                else if (state == 2) {
                    if (c == ' ' || c == '\t') { }
                    else {
                        //begin value
                        tmp += c;
                        state = 3;
                    }
                }
                else if (state == 3) {
                    // The value keeps everything to the end of the line, including later '=' signs
                    // and trailing blanks.
                    tmp += c;
                }
                //end of line
                if (i == line.Length - 1) {
                    if (state == 0) {
                        //bad
                        state = 4;
                    }
                    else if (state == 1) {
                        //end key
                        if (tmp != "") data.Add(tmp);
                    }
                    else if (state == 2) {
                        if (tmp != "") data.Add(tmp);
                    }
                    else if (state == 3) {
                        //end value
                        if (tmp != "") data.Add(tmp);
                    }
                }

            }
            return data;
        }

        public static FileSettings newInstance(string fileName) {
            return new FileSettings(fileName);
        }

        public string getStringValue(string key, string defaultValue) {
            if (set.ContainsKey(key)) {
                return set[key];
            }
            else {
                return defaultValue;
            }
        }

        public int getIntValue(string key, int defaultValue) {
            try {
                // The fallback "default" is never a number, so a missing key and an unparsable
                // value both end in defaultValue.
                return int.Parse(getStringValue(key, "default"));
            }
            catch {
                return defaultValue;
            }
        }
    }
}
