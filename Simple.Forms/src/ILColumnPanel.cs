/*
 * Hosts an ILList's header strip: the column header controls, arranged by an ILColumnLayoutEngine,
 * and a hidden 13×13 check-all box at the left edge. Ticking the box adds every unchecked list
 * item to CheckedItems in one batch, and clearing it removes them all in one batch.
 * ChangeAutoCloumn picks one column to fill the width the others leave and sets anchors so that it
 * stretches when the panel is resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms.Layout;

namespace Simple.Forms {
    [ToolboxItem(false)]
    internal class ILColumnPanel : ILRect {
        CheckBox _chkAll = new CheckBox() { Width = 13, Height = 13, Visible = false };
        ILColumnLayoutEngine _layoutEngine = new ILColumnLayoutEngine();
        ILListColumn _autoColumn;
        ILList _list;
        public ILColumnPanel(ILList list) {
            this._list = list;
            Controls.Add(_chkAll);
            _chkAll.CheckedChanged += new EventHandler(_chkAll_CheckedChanged);
        }

        /// <summary>
        /// Only unchecked items are collected, so AddRange gets items that are not yet in the
        /// checked set. Unchecking passes an array snapshot, so the removals don't run over the
        /// sequence they shrink.
        /// </summary>
        private void _chkAll_CheckedChanged(object sender, EventArgs e) {
            if(_list != null) {
                if(_chkAll.Checked) {
                    List<ILListItem> items = new List<ILListItem>(_list.Items.Count);
                    foreach(ILListItem item in _list.Items) {
                        if(!item.Checked) {
                            items.Add(item);
                        }
                    }
                    _list.CheckedItems.AddRange(items);
                    items.Clear();
                } else {
                    _list.CheckedItems.RemoveRange(_list.CheckedItems.ToArray());
                }
            }
        }
        public override LayoutEngine LayoutEngine {
            get {
                return _layoutEngine;
            }
        }
        internal ILListColumn AutoCloumn {
            get { return _autoColumn; }
            set { _autoColumn = value; }
        }
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            IEnumerable<ILListColumn> cols = Controls.OfType<ILListColumn>();
            foreach(ILListColumn col in cols) {
                col.Height = this.Height;
            }
            // Keeps the box vertically centred. For example, a Height of 24 gives y = (24 - 13) /
            // 2 = 5.
            _chkAll.Location = new Point(3, (Height - _chkAll.Height) / 2);
            PerformLayout();
        }

        internal void ShowHeaderCheckBox(bool visible) {
            if(visible) {
                _chkAll.Location = new Point(3, (Height - _chkAll.Height) / 2);
                _chkAll.Visible = true;
            } else {
                _chkAll.Visible = false;
            }
            // Column 0 moves its icon and text 16 pixels right while the box shows, so it is
            // repainted to match.
            if(_list.Columns.Count > 0) {
                _list.Columns[0].Invalidate();
            }
        }

        internal void CheckStateChanged(CheckState state) {
            // The handler is detached around the assignment so that a state pushed in from the
            // list does not re-run the check-all or uncheck-all loop.
            _chkAll.CheckedChanged -= new EventHandler(_chkAll_CheckedChanged);
            _chkAll.CheckState = state;
            _chkAll.CheckedChanged += new EventHandler(_chkAll_CheckedChanged);
        }

        internal void ChangeAutoCloumn(ILListColumn column) {
            // A null column only resets every child, the box included, to top-left anchoring. The
            // stored auto column is kept.
            if(column == null) {
                foreach(Control ctrl in Controls) {
                    ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }
                return;
            } else if(column.Equals(_autoColumn)) {
                return;
            } else {
                if(_autoColumn != null) {
                    _autoColumn.AutoColumn = false;
                }
                _autoColumn = column;
                int index = column.Index;
                bool upToAuto = true;
                ILListColumn[] cols = Controls.OfType<ILListColumn>().ToArray();
                // The auto column takes the width the others leave. For example, a 400-wide panel
                // with other columns of 100 and 80 gives it 220.
                int othersWidth = cols.Where(c => !c.Equals(column)).Sum(c => c.Width);
                column.Width = this.Width - othersWidth;
                // In Controls order, columns up to the auto one stay anchored left. The auto one
                // is also anchored right, so it stretches. Columns after it are anchored right, so
                // they slide with the right edge.
                foreach(ILListColumn col in cols) {
                    if(upToAuto) {
                        col.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                        if(col.Index == index) {
                            col.Anchor = col.Anchor | AnchorStyles.Right;
                            upToAuto = false;
                        }
                    } else {
                        col.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    }
                }
            }
        }
    }
}
