/*
 * Persistence and string helpers for the gallery. GalleryTag is one favorite artist or title
 * record that round-trips through a comma-separated line, with Save writing it and Load reading it
 * back. Favorite lists and bookmarks are text files under the .gallery folder of a caller-given
 * directory, while settings live in a .NET configuration file opened into the shared mConfig. The
 * remaining helpers launch external processes, convert h:m:s strings to and from seconds, replace
 * text case-insensitively, and parse or rewrite the bracketed tags in file names.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Manina.Windows.Forms
{
    public class GalleryTag
    {
        public readonly string Label;

        public int Count { get; set; }
        public int Rating { get; set; }
        public string Homepage { get; set; }
        public string Category { get; set; }
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Count -1 and Rating 0 are the same defaults Load uses for missing fields; LastUpdated
        /// starts at today's date.
        /// </summary>
        public GalleryTag(string label)
        {
            this.Label = label;
            this.Count = -1;
            this.Rating = 0;
            this.Homepage = "";
            this.Category = "";
            LastUpdated = DateTime.Today;
        }

        /// <summary>
        /// Copies every field except the label, which is taken from newLabel; this is how a record
        /// gets a different name, since Label is readonly.
        /// </summary>
        public GalleryTag(string newLabel, GalleryTag tag)
        {
            this.Label = newLabel;
            this.Count = tag.Count;
            this.Rating = tag.Rating;
            this.Homepage = tag.Homepage;
            this.Category = tag.Category;
            this.LastUpdated = tag.LastUpdated;
        }

        /// <summary>
        /// Display form only: label, count in parentheses and the date as yy-MM-dd in brackets. The
        /// stored form comes from Save.
        /// </summary>
        public override string ToString()
        {
            return Label + " (" + Count.ToString() + ") [" + LastUpdated.ToString ("yy-MM-dd") + "]";
        }

        /// <summary>
        /// Parses the line Save writes, with fields label, count, rating, yyyy-MM-dd date, category
        /// and homepage. Trailing fields may be absent and get defaults (-1, 0, now, empty), and an
        /// empty date field also means now. E.g. "Rock,12,3" yields count 12 and rating 3. A
        /// non-numeric count or rating, or a badly formed date, throws. Values must not contain
        /// commas, since the line is split on every comma without quoting.
        /// </summary>
        internal static GalleryTag Load(string tag)
        {
            string[] fields = tag.Split (',');

            return new GalleryTag(fields [0])
            {
                Count = fields.Length > 1 ? Int32.Parse(fields[1]) : -1,
                Rating = fields.Length > 2 ? Int32.Parse(fields[2]) : 0,
                LastUpdated = (fields.Length > 3 && fields[3].Length > 0) ? DateTime.ParseExact(fields[3], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None) : DateTime.Now,
                Category = fields.Length > 4 ? fields[4] : "",
                Homepage = fields.Length > 5 ? fields[5] : "",
            };
        }

        /// <summary>
        /// Writes the six fields in the order Load reads them, with empty strings where there is no
        /// category or homepage.
        /// </summary>
        internal string Save()
        {
            return Label + "," + Count.ToString() + "," + Rating.ToString() + "," + LastUpdated.ToString("yyyy-MM-dd") + "," + Category + "," + Homepage;
        }
    }

    public static class GalleryUtility
    {
        /// <summary>
        /// Paths below are relative to the directory handed to each call and are joined with
        /// backslashes.
        /// </summary>
        public const string ConfigFolderName = ".gallery";
        public const string MyFavoriteArtistListFileName = ConfigFolderName + "\\" + "authors.txt";
        public const string MyFavoriteTitleListFileName = ConfigFolderName + "\\" + "titles.txt";
        public const string MyBookmarkFileName = ConfigFolderName + "\\" + "bookmarks.txt";

        /// <summary>
        /// Shared by GetSetting and UpdateSetting. It stays null until SetConfigFileName runs or a
        /// settings call opens the executable's own config file.
        /// </summary>
        private static Configuration mConfig;

        public static IEnumerable<GalleryTag> LoadFavArtistList(string dirPath)
        {
            return LoadFavLists(dirPath, "author");
        }
        
        public static IEnumerable<GalleryTag> LoadFavTitleList(string dirPath)
        {
            return LoadFavLists(dirPath, "title");
        }

        public static bool SaveFavArtistList(string dirPath, IEnumerable<GalleryTag> entries)
        {
            return SaveFavLists(dirPath, entries, "author");
        }
        
        public static bool SaveFavTitleList(string dirPath, IEnumerable<GalleryTag> entries)
        {
            return SaveFavLists(dirPath, entries, "title");
        }

        /// <summary>
        /// Iterator method: nothing runs until the result is enumerated, not even the type check or
        /// the file open, so an unknown type throws at enumeration rather than at the call. A
        /// missing file yields no records. Each line becomes one GalleryTag, and the reader stays
        /// open until enumeration ends or is disposed.
        /// </summary>
        public static IEnumerable<GalleryTag> LoadFavLists(string dirPath, string type)
        {
            string favListPath;
            switch (type)
            {
                case "author":
                    favListPath = dirPath + "\\" + GalleryUtility.MyFavoriteArtistListFileName;
                    break;
                case "title":
                    favListPath = dirPath + "\\" + GalleryUtility.MyFavoriteTitleListFileName;
                    break;
                default:
                    throw new Exception ("Unknow record type: " + type);
            }

            if (File.Exists(favListPath))
            {
                using (StreamReader reader = File.OpenText(favListPath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        yield return GalleryTag.Load(line);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the list file with one Save line per entry. An unknown type throws before the
        /// try. Any exception from the writer or from enumerating entries, such as a missing
        /// .gallery folder, returns false.
        /// </summary>
        public static bool SaveFavLists(string dirPath, IEnumerable<GalleryTag> entries, string type)
        {
            string favListPath;
            switch (type)
            {
                case "author":
                    favListPath = dirPath + "\\" + GalleryUtility.MyFavoriteArtistListFileName;
                    break;

                case "title":
                    favListPath = dirPath + "\\" + GalleryUtility.MyFavoriteTitleListFileName;
                    break;
                
                default:
                    throw new Exception("Unknow record type: " + type);
            }

            try
            {
                using (var writer = new StreamWriter(favListPath))
                {
                    foreach (var tag in entries)
                    {
                        writer.WriteLine(tag.Save());
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }        
        }

        /// <summary>
        /// Replaces mConfig, so every later GetSetting and UpdateSetting uses this file; without
        /// this call they open the executable's own config.
        /// </summary>
        public static void SetConfigFileName(string fileName)
        {
            var configMap = new ExeConfigurationFileMap { ExeConfigFilename = fileName };
            mConfig = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        public static string GetSetting(string key, string defaultValue = null)
        {
            if (mConfig == null)
            {
                mConfig = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            }

            var appSettings = mConfig.AppSettings.Settings;
            
            // A missing key with a default writes that default into the config before returning
            // it, so the next call finds it. With no default the result is null and nothing is
            // written.
            if (appSettings[key] == null)
            {
                if (defaultValue != null)
                {
                    UpdateSetting(key, defaultValue, false);
                    return defaultValue;
                }
                return null;
            }
            else
            {
                return appSettings[key].Value;
            }
        }

        /// <summary>
        /// A null value is ignored and leaves the setting untouched.
        /// </summary>
        public static void UpdateSetting(string key, string value, bool keepOldValue = false)
        {
            if (value == null)
                return;

            if (mConfig == null)
            {
                mConfig = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            }

            // With keepOldValue, the new value is appended to the old one with a comma instead of
            // replacing it.
            var oldValue = mConfig.AppSettings.Settings[key];
            // oldValue is read before Remove discards the entry; e.g. old "a" plus "b" gives
            // "a,b".
            mConfig.AppSettings.Settings.Remove(key);
            mConfig.AppSettings.Settings.Add(key, keepOldValue && oldValue != null ? oldValue.Value + "," + value : value);
            try
            {
                // A save error is swallowed, and the change then lives only in the in-memory
                // mConfig. RefreshSection makes ConfigurationManager reread appSettings from disk.
                mConfig.Save(ConfigurationSaveMode.Modified);
            }
            catch (ConfigurationErrorsException)
            {}
            ConfigurationManager.RefreshSection("appSettings");
        }
        
        /// <summary>
        /// Lists ConfigurationManager.AppSettings, the application's default config, which is not
        /// necessarily the file mConfig points to.
        /// </summary>
        public static void DumpSettings()
        {
            foreach (string key in ConfigurationManager.AppSettings)
            {
                string value = ConfigurationManager.AppSettings[key];

                Console.WriteLine("Key: {0}, Value: {1}", key, value);
            }

        }

        /// <summary>
        /// Runs file.exe on the path with no window and returns the text after the first semicolon
        /// of its output, prefixed with "Format: ". With no semicolon, IndexOf gives -1 and the
        /// whole output is kept. Trailing backslashes in the path are doubled, because under
        /// Windows argument parsing, backslashes right before the closing quote would escape it;
        /// e.g. C:\dir\ is passed as "C:\dir\\". Any failure returns an empty string.
        /// </summary>
        public static string GetVideoInfo(string filename)
        {
            try
            {
                var proc = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        FileName = "file.exe",
                        Arguments = "\"" + Regex.Replace(filename, @"(\\+)$", @"$1$1") + "\"",
                    }
                };
                proc.Start();
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // redirected pipe.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                output = output.Substring(output.IndexOf(';') + 1).Trim();

                return "Format: " + output;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Opens the path through the shell, so documents start in their associated program. It
        /// does not wait for that program, and a failure to start throws to the caller.
        /// </summary>
        public static void RunShell(string filePath, string workDir = null)
        {
            var proc = new Process();
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.FileName = filePath;

            if (workDir != null)
            {
                proc.StartInfo.WorkingDirectory = workDir;
            }
            proc.Start();
        }

        /// <summary>
        /// Needs exactly three colon-separated integers, weighted 3600, 60 and 1; e.g. "01:02:03"
        /// gives 3723. Any other part count, or any non-integer part, returns -1. Parts are not
        /// range-checked, so "0:90:0" gives 5400.
        /// </summary>
        public static int TimeToSeconds(string timeString)
        {
            int total = 0;
            string[] items = timeString.Split(':');

            if (items.Length != 3)
                return -1;

            int unit = 3600;
            foreach (string item in items)
            {
                int value = 0;
                if (!Int32.TryParse(item, out value))
                {
                    total = -1;
                    break;
                }

                total += value * unit;
                unit /= 60;          
            }

            return total;
        }

        /// <summary>
        /// hh shows only the hours component of the span, so 90000 seconds (one day and one hour)
        /// formats as 01:00:00.
        /// </summary>
        public static string SecondsToTime(int seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            return t.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Overwrites the bookmarks file with one entry per line. There is no try, so write errors
        /// reach the caller; otherwise the result is true.
        /// </summary>
        public static bool SaveBookmarks(string dirPath, IEnumerable<string> entries)
        {
            using (var writer = new StreamWriter(dirPath + "\\" + GalleryUtility.MyBookmarkFileName))
            {
                foreach (var bookmark in entries)
                {
                    writer.WriteLine(bookmark);
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps only trimmed lines that name existing files and reports all the others in one
        /// message box. A blank line also fails File.Exists and appears as an empty entry in that
        /// list. With no bookmark file the list is empty.
        /// </summary>
        public static IEnumerable<string> LoadBookmarks(string dirPath)
        {
            string bookmarkFileName = dirPath + "\\" + GalleryUtility.MyBookmarkFileName;

            var bookmarks = new List<string>();
            var missingFiles = new StringBuilder();
            if (File.Exists(bookmarkFileName))
            {
                using (StreamReader reader = File.OpenText(bookmarkFileName))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (!File.Exists(line))
                        {
                            missingFiles.Append (line).Append("\n");
                            continue;
                        }
                        bookmarks.Add(line);
                    }
                }
                if (missingFiles.Length > 0)
                {
                    System.Windows.Forms.MessageBox.Show ("The following files in the bookmark are missing:" +
                        "\n\n" + missingFiles.ToString() + "\n" +
                        "Please check '" + bookmarkFileName + "' to correct possible problems.");
                }
            }


            return bookmarks;
        }

        /// <summary>
        /// Replaces every non-overlapping occurrence of pattern regardless of case and keeps the
        /// rest of original unchanged. Matches are found in upper-cased copies, while the
        /// characters themselves are taken from original at the same indexes. The buffer allows for
        /// the most matches possible, original.Length / pattern.Length, times the growth per match,
        /// and does not grow when the replacement is shorter. E.g. ("aXbx", "x", "yy"): c = 4,
        /// buffer 8, result "ayybyy".
        /// </summary>
        public static string ReplaceCI(string original, string pattern, string replacement)
        {
            int n = 0;
            int m = 0;
            int r = 0;
            var s = original.ToUpper();
            var p = pattern.ToUpper();
            var c = (original.Length/pattern.Length)*(replacement.Length - pattern.Length);
            var array = new char[original.Length + Math.Max(0, c)];
            while ((n = s.IndexOf(p, m)) != -1)
            {
                for (int j = m; j < n; j++)
                    array[r++] = original[j];
                for (int k = 0; k < replacement.Length; k++)
                    array[r++] = replacement[k];
                m = n + pattern.Length;
            }

            // m is still 0 only when nothing matched, and then the original instance itself is
            // returned.
            if (m == 0) return original;
            for (int j = m; j < original.Length; j++)
                array[r++] = original[j];
            return new string(array, 0, r);
        }

        /// <summary>
        /// Rewrites each top-level ( ) or [ ] group with editTag and copies the text between groups
        /// unchanged. The inner text is trimmed before editTag sees it. The result is wrapped in
        /// the opening character and the character that closed the group. E.g. "a ( x ) [y]" with
        /// an upper-casing editTag gives "a (X) [Y]". Unbalanced brackets, or an editTag result of
        /// "", throw InvalidDataException.
        /// </summary>
        public static string UpdateTags(string fileName, Func<string, string> editTag)
        {
            var sb = new StringBuilder(fileName.Length);
            int i;
            int start = 0, end = 0;
            char ch1;
            char ch2 = '\0';
            for (i = 0; i < fileName.Length; i++)
            {
                if (fileName[i] == '(' || fileName[i] == '[')
                {
                    sb.Append(fileName.Substring(end, i - end));                
                    ch1 = fileName[i];
                    start = i + 1;
       
                    // b1 counts open parentheses and b2 open brackets. The group ends at the first
                    // character where both are zero, so nested groups of either kind stay inside
                    // the outer tag.
                    int b1 = (fileName[i] == '(' ? 1: 0);
                    int b2 = 1 - b1;
                    while (++i < fileName.Length)
                    {
                        if (fileName[i] == '(')
                            b1++;
                        else if (fileName[i] == '[')
                            b2++;
                        else if (fileName[i] == ')')
                            b1--;
                        else if (fileName[i] == ']')
                            b2--;
                        
                        if (b1 == 0 && b2 == 0)
                        {
                            ch2 = fileName[i];
                            break;
                        }
                    }

                    if (b1 != 0 || b2 != 0)
                    {
                        throw new InvalidDataException ("Malformed tag: " + fileName);
                    }

                    var tag = fileName.Substring(start, i - start).Trim();
                    var editedTag = editTag(tag);
                    if (editedTag == string.Empty)
                        throw new InvalidDataException("Empty tag is not allowed.");
                    
                    sb.Append(ch1 + editedTag + ch2);
                    end = i + 1;
                }
            }

            // i equals fileName.Length here, so this copies the tail after the last group.
            if (end < fileName.Length)
            {
                sb.Append(fileName.Substring(end, i - end));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits a file name, minus its extension, into the plain text outside top-level brackets
        /// and the bracket contents in order. Plain pieces are trimmed and joined with no
        /// separator, so "a (x) b" gives "ab" and ["x"]. Unbalanced brackets return null.
        /// </summary>
        public static Tuple <string, string[], bool> ExtractTagsFromFileName(string fileName)
        {
            fileName = Path.GetFileNameWithoutExtension(fileName);

            var sb = new StringBuilder(fileName.Length);
            var tags = new LinkedList<string>();
            // Holds the number of bracket groups seen before the first non-empty plain text, or -1
            // when there is no plain text.
            int indexOfFirstTag = -1;

            int tagCount = 0;
            bool isSequenceNo = false;
            int i;
            int start = 0;
            for (i = 0; i < fileName.Length; i++)
            {
                if (fileName[i] == '(' || fileName[i] == '[')
                {
                    var s = fileName.Substring(start, i - start).Trim();
                    if (s != string.Empty)
                    { 
                        if (indexOfFirstTag < 0)
                            indexOfFirstTag = tagCount;
                        sb.Append(s);
                    }
                    start = i + 1;

                    int b1 = (fileName[i] == '(' ? 1 : 0);
                    int b2 = 1 - b1;
                    while (++i < fileName.Length)
                    {
                        if (fileName[i] == '(')
                            b1++;
                        else if (fileName[i] == '[')
                            b2++;
                        else if (fileName[i] == ')')
                            b1--;
                        else if (fileName[i] == ']')
                            b2--;

                        if (b1 == 0 && b2 == 0)
                        {
                            break;
                        }
                    }

                    if (b1 != 0 || b2 != 0)
                    {
                        return null;
                    }

                    string tag = fileName.Substring(start, i - start).Trim();
                    tags.AddLast(tag);
                    tagCount++;

                    start = i + 1;
                }
            }
            if (start < fileName.Length)
            {
                var s = fileName.Substring(start, i - start).Trim();
                // Plain text after the last tag counts as plain text too.
                if (s != string.Empty && indexOfFirstTag < 0)
                    indexOfFirstTag = tagCount;
                sb.Append(s);
            }

            
            // isSequenceNo is set when at least two groups come before the plain text and the
            // first group ends in a digit. E.g. "[abc1][x] Title (y)" gives ("Title", ["abc1",
            // "x", "y"], true). Two or more tags exist whenever this branch runs, so tags.First is
            // present.
            if (indexOfFirstTag > 1)
            {
                string firstTag = tags.First.Value;
                if (firstTag.Length > 0)
                {
                    var lastChar = firstTag[firstTag.Length - 1];
                    if (lastChar >= '0' && lastChar <= '9')
                        isSequenceNo = true;
                }
            }

            var archiveTags = new string[tags.Count];
            var newFileName = sb.ToString();
            tags.CopyTo(archiveTags, 0);
            return Tuple.Create (newFileName, archiveTags, isSequenceNo);
        }
    } 
}
