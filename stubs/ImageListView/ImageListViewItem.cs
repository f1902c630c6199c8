// Stand-in for the ImageListView control library, which is not served here: one item of the view,
// a file path whose thumbnail and details come from its adaptor.
using System;
using System.Drawing;
using System.IO;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// A file shown in an ImageListView. The thumbnail is fetched once through the adaptor when it
    /// is first needed; the details are read once from the adaptor's GetDetails.
    /// </summary>
    public class ImageListViewItem
    {
        private const int RatingPropertyItem = 18246;

        private ImageListView mOwner;
        private ImageListView.ImageListViewItemAdaptor mAdaptor;
        private string mFilePath;
        private Image mThumbnail;
        private CacheState mThumbnailCacheState;
        private bool mDetailsRead;
        private string mArtist;
        private string mTitle;
        private string mDescription;

        internal ImageListViewItem(ImageListView owner, string filePath, ImageListView.ImageListViewItemAdaptor adaptor)
        {
            mOwner = owner;
            mFilePath = filePath;
            mAdaptor = adaptor;
            mThumbnailCacheState = CacheState.Unknown;
        }

        public string FilePath
        {
            get { return mFilePath; }
        }

        public string FileName
        {
            get { return Path.GetFileName(mFilePath); }
        }

        public string Artist
        {
            get { ReadDetails(); return mArtist; }
        }

        public string Title
        {
            get { ReadDetails(); return mTitle; }
        }

        public string Description
        {
            get { ReadDetails(); return mDescription; }
        }

        public CacheState ThumbnailCacheState
        {
            get { return mThumbnailCacheState; }
        }

        /// <summary>
        /// The adaptor's thumbnail, fetched on first use. A failed fetch marks the item
        /// CacheState.Error and is not retried until UpdateThumbnail.
        /// </summary>
        public Image ThumbnailImage
        {
            get
            {
                if (mThumbnailCacheState == CacheState.Unknown)
                {
                    try
                    {
                        mThumbnail = mAdaptor.GetThumbnail(mFilePath, mOwner.ThumbnailSize, UseEmbeddedThumbnails.Auto, true, false);
                        mThumbnailCacheState = mThumbnail != null ? CacheState.Cached : CacheState.Error;
                    }
                    catch (Exception)
                    {
                        mThumbnailCacheState = CacheState.Error;
                    }
                }
                return mThumbnail;
            }
        }

        /// <summary>
        /// The EXIF Rating item of the thumbnail, or 0 when it has none.
        /// </summary>
        public ushort Rating
        {
            get
            {
                Image thumb = ThumbnailImage;
                if (thumb != null && Array.IndexOf(thumb.PropertyIdList, RatingPropertyItem) >= 0)
                {
                    return BitConverter.ToUInt16(thumb.GetPropertyItem(RatingPropertyItem).Value, 0);
                }
                return 0;
            }
        }

        public Image GetCachedImage(CachedImageType imageType)
        {
            return ThumbnailImage;
        }

        /// <summary>
        /// Drops the thumbnail, so it is fetched again and repainted.
        /// </summary>
        public void UpdateThumbnail()
        {
            mThumbnail = null;
            mThumbnailCacheState = CacheState.Unknown;
            mOwner.Invalidate();
        }

        private void ReadDetails()
        {
            if (mDetailsRead)
            {
                return;
            }
            mDetailsRead = true;
            foreach (Utility.Tuple<ColumnType, string, object> detail in mAdaptor.GetDetails(mFilePath, false))
            {
                if (detail == null)
                {
                    continue;
                }
                switch (detail.Item1)
                {
                    case ColumnType.Artist:
                        mArtist = detail.Item3 as string;
                        break;
                    case ColumnType.Title:
                        mTitle = detail.Item3 as string;
                        break;
                    case ColumnType.Description:
                        mDescription = detail.Item3 as string;
                        break;
                }
            }
        }
    }
}
