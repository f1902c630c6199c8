/*
 * Tests the gallery's item details, renderer, progress dialog and form against real files.
 * GetDetails reads title, artist and description out of the bracketed groups in a file name. The
 * rating area is checked against the measured item size. A GalleryForm is built over a TestFolder,
 * which sets up the gallery cache first and deletes everything afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Manina.Windows.Forms;
using Xunit;

namespace Gallery.Tests
{
    public class GalleryTests
    {
        /// <summary>
        /// Each file holds the four bytes of "text", so the size part reads 0MB. In the first row
        /// the leading bracketed number is dropped and Band becomes the artist. In the third row
        /// the number becomes the artist and the later groups join the description.
        /// </summary>
        [Theory]
        [InlineData("[2019] [Band] [Live] Song.mp3", "Song", "Band", "Live / 0MB / MP3")]
        [InlineData("[Band] [Live] Song.mp3", "Song", "Band", "Live / 0MB / MP3")]
        [InlineData("[2019] Song [Band] [Live].mp3", "Song", "2019", "Band / Live / 0MB / MP3")]
        [InlineData("Plain Song.mp3", "Plain Song", "", "0MB / MP3")]
        [InlineData("[Band Song.mp3", "", "Band Song", "0MB / MP3")]
        [InlineData("[] [] Song.mp3", "Song", "", "0MB / MP3")]
        public void GetDetailsParsesTitleArtistAndDescriptionFromTheName(string name, string title, string artist, string description)
        {
            using (var folder = new TestFolder())
            {
                var details = new GalleryAdaptor().GetDetails(folder.File(name), false);

                // Slots 5, 6 and 7 hold title, description and artist, and the third value of each
                // tuple is the text.
                Assert.Equal(8, details.Length);
                Assert.Equal(ColumnType.Title, details[5].Item1);
                Assert.Equal(title, details[5].Item3);
                Assert.Equal(description, details[6].Item3);
                Assert.Equal(artist, details[7].Item3);
            }
        }

        [Fact]
        public void GetDetailsOfAMissingFileGivesEightNullSlots()
        {
            // A missing file still yields eight slots, all null; Assert.Equal compares the arrays
            // element by element.
            Assert.Equal(new Utility.Tuple<ColumnType, string, object>[8],
                new GalleryAdaptor().GetDetails(Path.Combine(Path.GetTempPath(), "missing.zip"), false));
        }

        [Fact]
        public void TheStarRowLiesInsideTheMeasuredItem()
        {
            using (var view = new ImageListView())
            {
                var renderer = new GalleryRenderer();
                view.SetRenderer(renderer);

                Size item = renderer.MeasureItem(View.Thumbnails);

                // Contains with a rectangle passes only when the whole rating area lies inside the
                // item placed at the origin.
                Assert.True(new RectangleF(PointF.Empty, item).Contains(renderer.GetRatingRegionBoundary()));
            }
        }

        [Fact]
        public void ProgressDialogHandsBackTheResultOfItsWork()
        {
            // ReportProgress is called from inside the work, and the test expects ShowDialog to
            // return once the work has set e.Result.
            using (var dialog = new ProgressDialog("Working...", (sender, e) =>
            {
                ((BackgroundWorker)sender).ReportProgress(50, "half");
                e.Result = new[] { "done" };
            }))
            {
                dialog.ShowDialog();

                Assert.Equal(new[] { "done" }, dialog.GetResult());
            }
        }

        [Fact]
        public void GalleryFormShowsEveryFileOfItsFolder()
        {
            using (var folder = new TestFolder())
            {
                folder.File("[Band] One.txt");
                folder.File("Two.mp4");
                folder.File("Three.zip");

                using (var form = new GalleryForm(folder.Path))
                {
                    var view = (ImageListView)form.Controls[0];

                    Assert.Equal(3, view.Items.Count);
                    Assert.Contains(view.Items, item => item.Artist == "Band");
                }
            }
        }
    }
}
