/*
 * Supplies an ImageListView item adaptor whose item keys are file paths. GetThumbnail returns a
 * stored thumbnail for a path, or builds one with the video or archive helper chosen by extension
 * and saves it before returning it. GetDetails reads the file dates, size and path, then splits
 * the file name into title, artist and description using its bracketed groups. The path string
 * itself serves as both the unique identifier and the source image. The class keeps no state, so
 * its calls need no particular order.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Manina.Windows.Forms;

namespace Manina.Windows.Forms {
    internal class GalleryAdaptor : ImageListView.ImageListViewItemAdaptor {

        public override Image GetThumbnail(object key, Size size, UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC) {
            string path = key as string;

            // When CheckThumbnail reports false, a thumbnail is built only for extensions the
            // video or archive helper accepts; any other file, or a null result from the helper,
            // returns null and nothing is saved.
            if (!ThumbUtility.CheckThumbnail(path)) {
                Image thumb = null;
                if (VideoThumbEditor.CheckExtension(path))
                    thumb = VideoThumbEditor.GetThumb(path);
                else if (ArchiveThumbEditor.CheckExtension(path))
                    thumb = ArchiveThumbEditor.GetThumb(path);
                if (thumb != null) {
                    ThumbUtility.SaveThumbnail(thumb, 0, path);
                    return thumb;
                }
                return null;
            }
            return ThumbUtility.LoadThumbnail(path);
        }

        public override string GetUniqueIdentifier(object key, Size size, UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC) {
            // The path alone is the identifier, so size and the flags are ignored and one path
            // gives the same identifier at every size; a non-string key throws on this cast.
            return (string)key;
        }

        public override string GetSourceImage(object key) {
            return key as string;
        }

        public override Utility.Tuple<ColumnType, string, object>[] GetDetails(object key, bool useWIC) {
            string path = key as string;

            // Eight slots match the eight entries written when the file exists; for a missing file
            // all eight stay null.
            Utility.Tuple<ColumnType, string, object>[] ret = new Utility.Tuple<ColumnType, string, object>[8];
            int pos = 0;

            if (File.Exists(path)) {
                // Get the file date.
                FileInfo info = new FileInfo(path);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.DateCreated, string.Empty, info.CreationTime);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.DateAccessed, string.Empty, info.LastAccessTime);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.DateModified, string.Empty, info.LastWriteTime);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.FileSize, string.Empty, info.Length);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.FilePath, string.Empty, path);

                // Parse title
                #region parse title
                string fileName = Path.GetFileName(path);
                // Only the name without its extension is parsed; ext keeps its leading dot.
                string name = Path.GetFileNameWithoutExtension(fileName);
                string ext = Path.GetExtension(fileName);

                string artist = string.Empty;
                string part0 = string.Empty;
                string title = "No title";

                var titlebuf = new StringBuilder(name.Length);
                var descbuf = new StringBuilder(name.Length);

                // Current scan position.
                int p = 0;
                // Start of the current segment.
                int p0 = 0;
                // Number of groups before the first title text.
                int leadingGroupCount = -1;
                // Number of bracketed groups.
                int groupCount = 0;

                // Text outside brackets is collected into the title, while each top-level group
                // goes to part0, then artist, then the description in that order.
                for (; p < name.Length; p++) {
                    if (name[p] == '(' || name[p] == '[') {
                        title = name.Substring(p0, p - p0);

                        if (!IsSpace(title)) {
                            // leadingGroupCount records how many groups came before the first
                            // non-blank title text. It stays -1 when the name holds no title text.
                            if (leadingGroupCount < 0) leadingGroupCount = groupCount;
                            titlebuf.Append(title);
                        }

                        p0 = ++p;

                        int depth = 1;
                        // Both bracket kinds share one counter, so "(x[y])" forms a single group.
                        for (; depth > 0 && p < name.Length; p++) {
                            switch (name[p]) {
                                case '(':
                                case '[':
                                    depth++;
                                    break;
                                case ')':
                                case ']':
                                    depth--;
                                    break;
                            }
                        }

                        // Steps back so p sits on the closing bracket. When no bracket closed the
                        // group, p stays at the end of the name, so the group keeps its last
                        // character.
                        if (depth == 0) p--;

                        // For "[2019] Song", the group runs from index 1 up to the ']' at index 5,
                        // giving "2019".
                        string groupText = name.Substring(p0, p - p0).Trim();

                        groupCount++;

                        if (part0 == string.Empty)
                            part0 = groupText;
                        else if (artist == string.Empty)
                            artist = groupText;
                        else
                            descbuf.Append(groupText).Append(" / ");

                        // The next segment starts after the closing bracket, and the outer p++
                        // also steps past it.
                        p0 = p + 1;
                    }
                }

                // Text after the last group, or the whole name when there are no brackets, is
                // added to the title.
                if (p0 < name.Length) {
                    title = name.Substring(p0, p - p0);
                    if (!IsSpace(title)) {
                        if (leadingGroupCount < 0) leadingGroupCount = groupCount;
                        titlebuf.Append(title);
                    }
                }

                // Integer division rounds down, so 5,500,000 bytes shows as "5MB" and anything
                // under 1 MiB shows as "0MB".
                descbuf.Append(info.Length / 1024 / 1024).Append("MB / ");

                // Substring(1) drops the dot, so ".mp4" becomes "MP4".
                if (ext != string.Empty)
                    descbuf.Append(ext.Substring(1).ToUpperInvariant());
                
                string description = descbuf.ToString().Trim();

                // Two or more groups before the title count as metadata only when the first
                // group ends in a digit, e.g. "[2019] [Band] [Live] Song" keeps leadingGroupCount 3.
                // Otherwise, also when part0 is empty, leadingGroupCount drops to 1.
                if (leadingGroupCount > 1) {
                    char lastChar = part0.LastOrDefault();

                    if (lastChar < '0' || lastChar > '9')
                        leadingGroupCount = 1;
                }

                // For "[Band] Song (Live)", leadingGroupCount is 1. The description becomes "Live
                // / 3MB / MP4" and the artist becomes "Band". With no groups, the artist ends up
                // empty.
                if (leadingGroupCount <= 1) {
                    if (artist != string.Empty)
                        description = artist + " / " + description;

                    artist = part0;
                }

                // Trim only clears the ends, so spaces between title segments are kept.
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.Title, string.Empty, titlebuf.ToString().Trim());
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.Description, string.Empty, description);
                ret[pos++] = new Utility.Tuple<ColumnType, string, object>(ColumnType.Artist, string.Empty, artist);
                #endregion
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsSpace(string text) {
            // Only the ' ' character counts as blank, and an empty string returns true.
            for (int p = 0; p < text.Length; p++)
                if (text[p] != ' ')
                    return false;
            return true;
        }

        /// <summary>
        /// The adaptor holds no fields, so there is nothing to release.
        /// </summary>
        public override void Dispose() {

        }
    }
}
