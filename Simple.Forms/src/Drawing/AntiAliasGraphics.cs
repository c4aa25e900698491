/*
 * Switches a Graphics object to anti-aliased smoothing for as long as the instance lives, and
 * Dispose puts back the mode the object had at construction, so a using block limits the change to
 * its body.
 */
#region using

using System;
using System.Drawing;
using System.Drawing.Drawing2D;

#endregion

namespace Simple.Forms.Drawing {
    /// <summary>
    ///     表示一个临时设置Graphics抗锯齿的类　可以通过Using来使用
    /// </summary>
    public class AntiAliasGraphics : IDisposable {
        private Graphics _graphics;
        private SmoothingMode _oldMode;

        /// <summary>
        ///     初始化一个临时设置Graphics抗锯齿的类
        /// </summary>
        /// <param name="graphics"></param>
        public AntiAliasGraphics(Graphics graphics) {
            _graphics = graphics;
            // Read before the change so Dispose can restore it.
            _oldMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        #region IDisposable 成员

        public void Dispose() {
            _graphics.SmoothingMode = _oldMode;
        }

        #endregion
    }
}
