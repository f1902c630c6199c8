/*
 * Tests GalleryUtility and the helpers beside it. Favourite lists, bookmarks and settings are
 * written to a TestFolder and read back. Bracketed file names are parsed and rewritten, and the
 * remaining tests cover case-insensitive replace, time conversion, URL encoding, date order, the
 * recycle bin, video info and running a shell script. Tests that change the settings file or the
 * environment rely on the assembly-wide switch that runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Manina.Windows.Forms;
using Xunit;

namespace Gallery.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void FavouriteListsAreSavedAndLoadedBack()
        {
            using (var folder = new TestFolder())
            {
                var band = new GalleryTag("Band") { Count = 3, Rating = 4, LastUpdated = new DateTime(2024, 5, 6), Category = "rock", Homepage = "http://band" };

                Assert.Empty(GalleryUtility.LoadFavArtistList(folder.Path));
                Assert.True(GalleryUtility.SaveFavArtistList(folder.Path, new[] { band }));
                Assert.True(GalleryUtility.SaveFavTitleList(folder.Path, new[] { new GalleryTag("Song") }));

                GalleryTag loaded = GalleryUtility.LoadFavArtistList(folder.Path).Single();
                // Comparing the Save output checks that every field survived the round trip, not
                // just the label.
                Assert.Equal(band.Save(), loaded.Save());
                Assert.Equal("Song", GalleryUtility.LoadFavTitleList(folder.Path).Single().Label);

                // A line with only a label and a count still loads: rating comes back as 0, and
                // category and homepage as empty strings.
                File.WriteAllText(Path.Combine(folder.Path, ".gallery", "authors.txt"), "Band,7\n");
                loaded = GalleryUtility.LoadFavArtistList(folder.Path).Single();
                Assert.Equal(new object[] { "Band", 7, 0, "", "" },
                    new object[] { loaded.Label, loaded.Count, loaded.Rating, loaded.Category, loaded.Homepage });
            }
        }

        [Fact]
        public void AnUnknownFavouriteListThrowsWhenEnumerated()
        {
            IEnumerable<GalleryTag> list = GalleryUtility.LoadFavLists(Path.GetTempPath(), "genre");

            // Nothing is thrown until the list is enumerated, so the unknown kind fails only
            // inside ToList. Assert.Throws needs exactly Exception here.
            Assert.Throws<Exception>(() => list.ToList());
            Assert.Throws<Exception>(() => GalleryUtility.SaveFavLists(Path.GetTempPath(), new GalleryTag[0], "genre"));
        }

        [Fact]
        public void BookmarksAreSavedAndLoadedBack()
        {
            using (var folder = new TestFolder())
            {
                var files = new[] { folder.File("a.zip"), folder.File("b.mp4") };

                Assert.True(GalleryUtility.SaveBookmarks(folder.Path, files));

                // The paths come back in the order they were saved.
                Assert.Equal(files, GalleryUtility.LoadBookmarks(folder.Path));
            }
        }

        [Fact]
        public void SettingsAreWrittenAndUpdated()
        {
            using (var folder = new TestFolder())
            {
                string config = Path.Combine(folder.Path, "gallery.config");
                GalleryUtility.SetConfigFileName(config);

                Assert.Null(GalleryUtility.GetSetting("size"));
                Assert.Equal("10", GalleryUtility.GetSetting("size", "10"));
                GalleryUtility.SetConfigFileName(config);
                // The default passed to GetSetting was stored: after the config file is set again,
                // the stored 10 wins over the new default of 20.
                Assert.Equal("10", GalleryUtility.GetSetting("size", "20"));

                GalleryUtility.UpdateSetting("size", "30");
                Assert.Equal("30", GalleryUtility.GetSetting("size"));
                GalleryUtility.UpdateSetting("size", "40", true);
                // Passing true appends the value after a comma instead of replacing it.
                Assert.Equal("30,40", GalleryUtility.GetSetting("size"));
            }
        }

        /// <summary>
        /// Item1 is the text outside the brackets with the extension dropped, so Song and End join
        /// as SongEnd, and parentheses inside a bracket stay in the tag. Only the first row flags
        /// its leading number as a sequence number.
        /// </summary>
        [Theory]
        [InlineData("[2019] [Band] Song 1.zip", "Song 1", "2019|Band", true)]
        [InlineData("[Band] [Live] Song.zip", "Song", "Band|Live", false)]
        [InlineData("[2019] Song [Band (x)] End.zip", "SongEnd", "2019|Band (x)", false)]
        [InlineData("Plain.zip", "Plain", "", false)]
        public void TagsAreExtractedFromTheFileName(string fileName, string name, string tags, bool isSequenceNo)
        {
            var result = GalleryUtility.ExtractTagsFromFileName(fileName);

            Assert.Equal(name, result.Item1);
            Assert.Equal(tags, string.Join("|", result.Item2));
            Assert.Equal(isSequenceNo, result.Item3);
        }

        [Fact]
        public void UnbalancedTagsAreRefused()
        {
            Assert.Null(GalleryUtility.ExtractTagsFromFileName("[Band Song.zip"));
            // UpdateTags refuses an unclosed bracket, and also a callback that turns a tag into
            // empty text.
            Assert.Throws<InvalidDataException>(() => GalleryUtility.UpdateTags("[Band Song", tag => tag));
            Assert.Throws<InvalidDataException>(() => GalleryUtility.UpdateTags("[Band] Song", tag => ""));
        }

        [Fact]
        public void UpdateTagsRewritesEachTopLevelGroup()
        {
            var seen = new List<string>();

            string result = GalleryUtility.UpdateTags("[a] b ( c [d] ).zip", tag => { seen.Add(tag); return tag.ToUpper(); });

            // Top-level square and round groups both go to the callback with their inner spaces
            // trimmed. The nested [d] arrives as part of c [d], and b, outside any group, is left
            // alone.
            Assert.Equal("[A] b (C [D]).zip", result);
            Assert.Equal(new[] { "a", "c [d]" }, seen);
        }

        [Fact]
        public void ReplaceCIReplacesEveryMatchIgnoringCase()
        {
            string none = "Song";

            // Each of the four a or A characters is replaced by xyz.
            Assert.Equal("xyzxyzxyz-xyz", GalleryUtility.ReplaceCI("aAa-A", "a", "xyz"));
            Assert.Equal("[Artist] Song", GalleryUtility.ReplaceCI("[BAND] Song", "band", "Artist"));
            // With no match, the very same string instance comes back.
            Assert.Same(none, GalleryUtility.ReplaceCI(none, "band", "Artist"));
        }

        [Fact]
        public void TimesConvertToAndFromSeconds()
        {
            // 1 hour, 2 minutes and 3 seconds make 3723 seconds. Text like 1:2 or a non-numeric
            // part gives -1, and 90000 seconds, one day and one hour, wraps to 01:00:00.
            Assert.Equal(3723, GalleryUtility.TimeToSeconds("01:02:03"));
            Assert.Equal(-1, GalleryUtility.TimeToSeconds("1:2"));
            Assert.Equal(-1, GalleryUtility.TimeToSeconds("01:xx:03"));
            Assert.Equal("01:02:03", GalleryUtility.SecondsToTime(3723));
            Assert.Equal("01:00:00", GalleryUtility.SecondsToTime(90000));
        }

        [Fact]
        public void UrlEncodeKeepsSafeCharactersAndEncodesTheRest()
        {
            // A space becomes +, the characters -_.!*() are kept, / becomes %2F and é becomes its
            // two UTF-8 bytes.
            Assert.Equal("a+b-_.!*()%2F%C3%A9", WebUtility.UrlEncode("a b-_.!*()/é"));
            Assert.Null(WebUtility.UrlEncode(null));
        }

        [Fact]
        public void DateItemsShowDayFirstAndSortByDate()
        {
            var dates = new List<DateItem> { new DateItem(new DateTime(2024, 3, 1)), new DateItem(new DateTime(2023, 12, 31)), new DateItem(new DateTime(2024, 1, 2)) };

            dates.Sort();

            // The sort follows the dates, not the day-first text, which would put 01-03-24 first.
            Assert.Equal(new[] { "31-12-23", "02-01-24", "01-03-24" }, dates.Select(date => date.ToString()));
        }

        [Fact]
        public void RecycleBinMovesToTheTrashOrDeletes()
        {
            // The old value is kept so that finally can restore it. The sent file is expected in
            // Trash/files under the redirected data folder, while the complete delete leaves no
            // copy anywhere.
            string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            using (var folder = new TestFolder())
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder.Path, "data"));
                string trash = Path.Combine(folder.Path, "data", "Trash", "files");
                try
                {
                    Assert.True(RecycleBin.SendSilently(folder.File("a.zip")));
                    Assert.True(RecycleBin.DeleteCompletelySilently(folder.File("b.zip")));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
                }

                Assert.Equal(new[] { Path.Combine(trash, "a.zip") }, Directory.GetFiles(trash));
                Assert.False(File.Exists(Path.Combine(folder.Path, "a.zip")));
                Assert.False(File.Exists(Path.Combine(folder.Path, "b.zip")));
            }
        }

        [Fact]
        public void VideoInfoDescribesTheContainer()
        {
            using (var folder = new TestFolder())
            {
                Assert.StartsWith("Format: ISO Media", GalleryUtility.GetVideoInfo(folder.Video("clip.mp4")));
            }
        }

        [Fact]
        public void RunShellRunsAProgramInTheWorkingFolder()
        {
            using (var folder = new TestFolder())
            {
                string script = folder.File("run.sh", "#!/bin/sh\npwd > out.txt\n");
                TestFolder.Run("chmod", "+x \"" + script + "\"");
                string work = Path.Combine(folder.Path, "work");
                Directory.CreateDirectory(work);

                // RunShell is not assumed to wait, so the test polls for out.txt up to 50 times
                // 100 ms and then sleeps once more so the write can finish. The printed folder
                // proves that the script ran in work.
                GalleryUtility.RunShell(script, work);

                string output = Path.Combine(work, "out.txt");
                for (int i = 0; i < 50 && !File.Exists(output); i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
                Assert.Equal(work, File.ReadAllText(output).Trim());
            }
        }
    }
}
