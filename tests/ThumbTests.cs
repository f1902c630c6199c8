/*
 * Tests thumbnail making on real archives, videos and cache paths. The archive and video editors
 * turn a file into a thumbnail image or null, and ThumbEditor lists an archive's entries in a
 * window owned by the gallery form. ThumbUtility maps files to thumbnail paths in the cache. Every
 * expected size here matches scaling to fit a 200 by 200 square with the aspect ratio kept.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Manina.Windows.Forms;
using Xunit;

namespace Gallery.Tests
{
    public class ThumbTests
    {
        private static Tuple<string, byte[]> Entry(string name, byte[] data)
        {
            return Tuple.Create(name, data);
        }

        /// <summary>
        /// Passes only when a thumbnail call leaves nothing behind in the cache's tmp folder.
        /// </summary>
        private static void AssertTempFolderEmpty(TestFolder folder)
        {
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(folder.Path, ".gallery", "tmp")));
        }

        [Fact]
        public void ArchiveThumbIsTheFirstImageInKeyOrder()
        {
            using (var folder = new TestFolder())
            {
                // Entries are written as b.png, a.txt, c.jpg. The expected 200 by 100 is the 40 by
                // 20 image scaled by 5, so b.png is chosen over c.jpg, whose square would give 200
                // by 200.
                string zip = folder.Zip("a.zip", Entry("b.png", TestFolder.Image(40, 20, Color.Red)),
                    Entry("a.txt", new byte[] { 65 }), Entry("c.jpg", TestFolder.Image(10, 10, Color.Blue)));

                using (Image thumb = ArchiveThumbEditor.GetThumb(zip))
                {
                    Assert.Equal(new Size(200, 100), thumb.Size);
                }
                AssertTempFolderEmpty(folder);
            }
        }

        [Fact]
        public void ArchiveThumbIsFoundInsideANestedArchive()
        {
            using (var folder = new TestFolder())
            {
                string inner = folder.Zip("inner.zip", Entry("x/picture.png", TestFolder.Image(20, 40, Color.Green)));
                // The inner zip is deleted once its bytes sit in the outer zip, so the 100 by 200
                // result can only come from the nested copy.
                string outer = folder.Zip("outer.zip", Entry("inner.zip", File.ReadAllBytes(inner)));
                File.Delete(inner);

                using (Image thumb = ArchiveThumbEditor.GetThumb(outer))
                {
                    Assert.Equal(new Size(100, 200), thumb.Size);
                }
                AssertTempFolderEmpty(folder);
            }
        }

        [Fact]
        public void ArchiveWithoutThumbGivesNull()
        {
            using (var folder = new TestFolder())
            {
                File.WriteAllBytes(Path.Combine(folder.Path, "a.png"), TestFolder.Image(10, 10, Color.Red));
                folder.File("b.txt");
                string solid = Path.Combine(folder.Path, "solid.7z");
                // The a command adds files, -bd turns off the progress indicator and -ms=on asks
                // for a solid archive; Run fails the test on a non-zero exit code.
                TestFolder.Run("7z", "a -bd -ms=on \"" + solid + "\" \"" + Path.Combine(folder.Path, "a.png") + "\" \"" + Path.Combine(folder.Path, "b.txt") + "\"");
                string text = folder.Zip("text.zip", Entry("a.txt", new byte[] { 65 }));

                Assert.Null(ArchiveThumbEditor.GetThumb(solid));
                Assert.Null(ArchiveThumbEditor.GetThumb(text));
                // The extension check ignores case.
                Assert.True(ArchiveThumbEditor.CheckExtension("A.ZIP"));
                Assert.False(ArchiveThumbEditor.CheckExtension("a.txt"));
            }
        }

        [Fact]
        public void ArchiveEditorListsTheFileEntriesOfAZip()
        {
            using (var folder = new TestFolder())
            {
                // The entry named dir/ ends in a slash, so it is a folder and must not be listed.
                // The expected list puts a.txt before dir/b.png, unlike the order in which they
                // were written.
                folder.Zip("a.zip", Entry("dir/", new byte[0]), Entry("dir/b.png", TestFolder.Image(10, 10, Color.Red)),
                    Entry("a.txt", new byte[] { 65 }));

                using (var form = new GalleryForm(folder.Path))
                using (var editor = new ThumbEditor(form))
                {
                    // The editor's window is expected as the form's only owned form, and the form
                    // stays disabled while it is open.
                    form.Show();
                    editor.EditThumb(((ImageListView)form.Controls[0]).Items[0]);

                    var list = form.OwnedForms.Single().Controls.Find("archiveViewer", true).Cast<ListBox>().Single();
                    Assert.Equal(new[] { "a.txt", "dir/b.png" }, list.Items.Cast<string>());
                    Assert.False(form.Enabled);
                }
            }
        }

        [Fact]
        public void VideoThumbFitsTheThumbnailSize()
        {
            using (var folder = new TestFolder())
            {
                // The 320 by 240 test clip scaled by 0.625 gives 200 by 150, and the upper-case
                // extension still passes.
                string video = folder.Video("clip.MP4");

                Assert.True(VideoThumbEditor.CheckExtension(video));
                using (Image thumb = VideoThumbEditor.GetThumb(video))
                {
                    Assert.Equal(new Size(200, 150), thumb.Size);
                }
                AssertTempFolderEmpty(folder);
                // A text file named .mp4 gives null rather than a thumbnail.
                Assert.Null(VideoThumbEditor.GetThumb(folder.File("not a video.mp4")));
                Assert.False(VideoThumbEditor.CheckExtension("a.zip"));
            }
        }

        [Fact]
        public void RatingTemplateLoadsFromTheProgram()
        {
            var resources = new ComponentResourceManager(typeof(ThumbUtility));

            Assert.IsAssignableFrom<Image>(resources.GetObject("rating"));
        }

        [Fact]
        public void ThumbPathsFollowTheCache()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.File("a.zip");
                string thumb = ThumbUtility.GetThumbPath(file);

                // GetThumbPath and GetFilePath map back and forth. CheckThumbnail turns true as
                // soon as a thumbnail file exists, even an empty one.
                Assert.Equal(file, ThumbUtility.GetFilePath(thumb));
                Assert.False(ThumbUtility.CheckThumbnail(file));
                File.WriteAllText(thumb, "");
                Assert.True(ThumbUtility.CheckThumbnail(file));
                Assert.True(ThumbUtility.IsImageFile("A.JPG"));
                // bmp is not accepted as an image, and neither is a bare jpg without a dot.
                Assert.False(ThumbUtility.IsImageFile("a.bmp"));
                Assert.False(ThumbUtility.IsImageFile("jpg"));
            }
        }
    }
}
