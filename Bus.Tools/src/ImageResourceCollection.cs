/*
 * Holds reference-counted image entries and a read-only view that finds them by resource name.
 * ImageQuoter and MultiStatusImageQuoter pair an image or image set with a count, and they raise
 * QuotChanged when code in this assembly swaps the object. ImageResourceCollection looks entries
 * up in a dictionary it receives from that code.
 */
using Simple;
using Simple.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Bus.Tools
{
    /// <summary>
    /// 实例。
    /// </summary>
    public class ImageQuoter
    {
        /// <summary>
        /// 获取或从外部设置对应的图片对象。
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// 获取或设置该图片的引用次数。当引用次数为0时，该对象即可被释放。
        /// </summary>
        public int Quote { get; internal set; }

        /// <summary>
        /// The count starts at 1 for the holder that creates the entry; only code in this assembly
        /// can change the count or the image.
        /// </summary>
        internal ImageQuoter(Image img, bool memory, string file, int quote = 1)
        {
            Image = img;
            Quote = quote;
            InMemory = memory;
            FileName = file;
        }

        /// <summary>
        /// 获取该图片是否是资源加密文件中的资源。
        /// </summary>
        public bool InMemory { get; private set; }

        /// <summary>
        /// 获取或设置该组图片所对应的文件。
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// 当图片对象变动时触发。
        /// </summary>
        public event Action<ImageQuoter> QuotChanged;

        /// <summary>
        /// QuotChanged fires after the new image is stored, so handlers read the replacement from
        /// Image; the old image is not disposed here.
        /// </summary>
        internal void SetImage(Image img)
        {
            Image = img;
            if (QuotChanged != null)
            {
                QuotChanged(this);
            }
        }
    }

    /// <summary>
    /// 表示处于运行时的多状态图片实例。
    /// </summary>
    public class MultiStatusImageQuoter
    {
        /// <summary>
        /// 获取或设置引用的组对象。
        /// </summary>
        public MultiStatusImage MultiStatusImage { get; private set; }

        /// <summary>
        /// 获取或设置当前图片集被引用的次数。
        /// </summary>
        public int Quote { get; internal set; }

        internal MultiStatusImageQuoter(MultiStatusImage img, int quote = 1)
        {
            MultiStatusImage = img;
            Quote = quote;
        }

        /// <summary>
        /// 当图片集对象变动时触发。
        /// </summary>
        public event Action<MultiStatusImageQuoter> QuotChanged;

        /// <summary>
        /// Same order as ImageQuoter.SetImage: store first, then notify.
        /// </summary>
        internal void SetMultiStatusImage(MultiStatusImage img)
        {
            MultiStatusImage = img;
            if (QuotChanged != null)
            {
                QuotChanged(this);
            }
        }
    }

    /// <summary>
    /// 表示按资源名访问的图片集合。
    /// </summary>
    public class ImageResourceCollection
    {
        private Dictionary<string, ImageQuoter> _dict;

        /// <summary>
        /// Keeps the caller's dictionary itself, so entries added or removed there later show up in
        /// lookups.
        /// </summary>
        internal ImageResourceCollection(Dictionary<string, ImageQuoter> dict)
        {
            _dict = dict;
        }

        /// <summary>
        /// 获取指定资源名对应的图片，不存在时返回null。
        /// </summary>
        public Image this[string resName]
        {
            get
            {
                // The name is normalised by Images.GetResPath, lower-cased and hashed with
                // Expansion.GetMD5, so names differing only in case map to one key; an unknown
                // name gives null, not an exception.
                string key = Expansion.GetMD5(Images.GetResPath(resName).ToLower());
                ImageQuoter quoter = null;
                _dict.TryGetValue(key, out quoter);
                if (quoter != null)
                {
                    return quoter.Image;
                }
                return null;
            }
        }
    }
}
