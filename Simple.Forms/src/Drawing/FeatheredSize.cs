/*
 * Holds four float amounts, one per edge, for a feathering size. The TypeConverter attribute lets
 * property grids and designer code show it as comma-separated text and expand it into Left, Top,
 * Right and Bottom rows.
 */
#region using
using System.ComponentModel;
#endregion

namespace Simple.Forms.Drawing {
    /// <summary>
    /// 定义羽化大小
    /// </summary>
    [TypeConverter(typeof(Simple.Forms.Drawing.FeatheredSizeConverter))]
    public struct FeatheredSize {
        public static readonly FeatheredSize Empty = new FeatheredSize(0);
        private float _left;
        /// <summary>
        /// RefreshProperties.All makes a property grid re-read every property after an edit, so the
        /// combined text row updates along with the edited field.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        public float Left {
            get { return _left; }
            set { _left = value; }
        }
        private float _top;
        [RefreshProperties(RefreshProperties.All)]
        public float Top {
            get { return _top; }
            set { _top = value; }
        }
        private float _right;
        [RefreshProperties(RefreshProperties.All)]
        public float Right {
            get { return _right; }
            set { _right = value; }
        }
        private float _bottom;
        [RefreshProperties(RefreshProperties.All)]
        public float Bottom {
            get { return _bottom; }
            set { _bottom = value; }
        }
        public FeatheredSize(float size) {
            _left = _top = _right = _bottom = size;
        }
        public FeatheredSize(float left, float top, float right, float bottom) {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }
        /// <summary>
        /// Uses the current culture and full float precision, so this text can differ from the
        /// converter's invariant, two-decimal string.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}, {1}, {2}, {3}", Left, Top, Right, Bottom);
        }
    }
}
