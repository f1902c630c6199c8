// Stand-in for the ImageListView control library, which is not served here: its enumerations,
// with the values that the gallery uses.
using System;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// How the items of an ImageListView are laid out.
    /// </summary>
    public enum View
    {
        Thumbnails,
    }

    /// <summary>
    /// The state an item is drawn in.
    /// </summary>
    [Flags]
    public enum ItemState
    {
        None = 0,
        Selected = 1,
        Hovered = 2,
        Focused = 4,
        Disabled = 8,
    }

    /// <summary>
    /// Whether the thumbnail of an item has been fetched from its adaptor.
    /// </summary>
    public enum CacheState
    {
        Unknown,
        Cached,
        Error,
    }

    /// <summary>
    /// The kind of image an item keeps.
    /// </summary>
    public enum CachedImageType
    {
        Thumbnail,
    }

    /// <summary>
    /// The detail an adaptor reports for an item.
    /// </summary>
    public enum ColumnType
    {
        DateCreated,
        DateAccessed,
        DateModified,
        FileSize,
        FilePath,
        Title,
        Description,
        Artist,
    }

    /// <summary>
    /// Whether an adaptor may use a thumbnail embedded in the source file.
    /// </summary>
    public enum UseEmbeddedThumbnails
    {
        Auto,
    }
}
