/*
 * Routes an item to a video or archive editor by its file extension, checking the video extensions
 * first and ignoring a file that matches neither. Each editor is created on first need with the
 * stored parent form and reused for later items.
 */
using System.Windows.Forms;
using Manina.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Dispatch thumbnail editing to a movie or archive editor
    /// </summary>
    internal class ThumbEditor : IThumbEditor
    {
        private IThumbEditor mVideoThumbEditor;
        private IThumbEditor mArchiveThumbEditor;
        private Form mForm;

        /// <summary>
        /// create a thumbnail editor
        /// </summary>
        /// <param name="parent"></param>
        public ThumbEditor(Form parent)
        {
            this.mForm = parent;
        }

        public void EditThumb(ImageListViewItem item)
        {
            string path = item.FilePath;
            if (VideoThumbEditor.CheckExtension(path))
            {
                if (mVideoThumbEditor == null) { mVideoThumbEditor = new VideoThumbEditor(mForm); }
                mVideoThumbEditor.EditThumb(item);
                return;
            }
            if (ArchiveThumbEditor.CheckExtension(path))
            {
                if (mArchiveThumbEditor == null) { mArchiveThumbEditor = new ArchiveThumbEditor(mForm); }
                mArchiveThumbEditor.EditThumb(item);
            }
        }

        /// <summary>
        /// Only editors that were actually created are disposed.
        /// </summary>
        public void Dispose()
        {
            if(mArchiveThumbEditor != null) { mArchiveThumbEditor.Dispose(); }
            if(mVideoThumbEditor != null) { mVideoThumbEditor.Dispose();  }
        }
    }
}
