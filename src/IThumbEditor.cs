using System;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// An editor that picks the cached thumbnail of a gallery item.
    /// </summary>
    internal interface IThumbEditor : IDisposable
    {
        void EditThumb(ImageListViewItem item);
    }
}
