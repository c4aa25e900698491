/*
 * Shows the current class's children in an ILList and turns the list's item-level selection, check
 * and activation events into events that carry ChildInfo arrays. SetSelection and SetChecked
 * choose items with a predicate on each item's ChildInfo. SetChecked holds back the per-item check
 * notifications with _checking and raises one combined event, and only if the checked set changed.
 * ReloadChildren must run after ChildInfo.SetChildren for the list to show the new class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Bus.Apx;
using Bus.Core;
using Simple.Forms;

namespace Bus.Start
{
    /// <summary>
    /// 学生列表：ILList 中每项为当前班级的一个孩子（姓名、学号），项的 Tag 为其 ChildInfo。
    /// </summary>
    public class ChildrenList : ILList, _ChildrenList
    {
        /// <summary>
        /// 选择或勾选发生变化时触发。
        /// </summary>
        public event SelectChildrenChangedEventHandler SelectChildrenChanged;
        /// <summary>
        /// 学生被激活（双击或按 Enter）时触发。
        /// </summary>
        public event ChildActivedEventHandler ChildActived;

        /// <summary>
        /// 创建学生列表。
        /// </summary>
        public ChildrenList()
        {
            ShowColumns = true;
            Columns.Add("姓名").Width = 110;
            Columns.Add("学号").AutoColumn = true;
            // Selection changes are always forwarded, including those caused by SetSelection.
            SelectedChanged += (s, e) => OnSelectChildrenChanged(SelectEventType.Selected, ToChildren(e.OldSelectedItems), ToChildren(e.NewSelectedItems));
            CheckedChanged += (s, e) =>
            {
                // Per-item check changes made inside Check are dropped here, because Check reports
                // their combined effect itself.
                if (!_checking) OnSelectChildrenChanged(SelectEventType.Checked, ToChildren(e.OldCheckedItems), ToChildren(e.NewCheckedItems));
            };
            ItemActive += (s, e) =>
            {
                // ActivedChild is null for an item without a ChildInfo tag.
                if (ChildActived != null) ChildActived(this, new ChildActivedEventArgs() { ActivedChild = ChildOf(e.Item) });
            };
        }

        /// <summary>
        /// SetChecked 正在改变勾选：其间各项的勾选变化不单独通知，结束后合为一次。
        /// </summary>
        private bool _checking;

        private void OnSelectChildrenChanged(SelectEventType type, ChildInfo[] oldSelect, ChildInfo[] newSelect)
        {
            // No arguments object is built when nothing is subscribed.
            if (SelectChildrenChanged == null) return;
            SelectChildrenChangedEventArgs args = new SelectChildrenChangedEventArgs() { EventType = type };
            args.SetOldSelect(oldSelect);
            args.SetNewSelect(newSelect);
            SelectChildrenChanged(this, args);
        }

        private static ChildInfo ChildOf(ILListItem item)
        {
            return item == null ? null : item.Tag as ChildInfo;
        }

        private static ChildInfo[] ToChildren(IEnumerable<ILListItem> items)
        {
            // A null item list becomes an empty array, so handlers always get an array. Items
            // without a ChildInfo tag give null entries.
            return items == null ? new ChildInfo[0] : items.Select(ChildOf).ToArray();
        }

        /// <summary>
        /// 只选中指定id的学生（没有该学生时清除选择）。
        /// </summary>
        public void SetSelection(int id)
        {
            Select(c => c.ID == id);
        }

        /// <summary>
        /// 只选中指定学号的学生（没有该学生时清除选择）。
        /// </summary>
        public void SetSelection(string stuNum)
        {
            Select(c => c.StuNum == stuNum);
        }

        private void Select(Func<ChildInfo, bool> match)
        {
            // Take(1) keeps only the first match. No match assigns an empty array, which clears
            // the selection.
            ILListItem[] items = Items.Where(i => match(ChildOf(i))).Take(1).ToArray();
            SelectedItems = items;
            if (items.Length > 0) EnsureVisible(items[0]);
        }

        /// <summary>
        /// 只勾选指定Id的学生。
        /// </summary>
        public void SetChecked(params int[] ids)
        {
            // Every item is set, so children not in ids are unchecked, and a call with no ids
            // unchecks everyone.
            Check(c => ids.Contains(c.ID));
        }

        /// <summary>
        /// 只勾选指定学号的学生（多个以逗号隔开）。
        /// </summary>
        public void SetChecked(string stuNums)
        {
            // For example, "001, 002" becomes "001" and "002", and each is then matched exactly
            // against student numbers.
            string[] nums = stuNums.Split(',').Select(n => n.Trim()).ToArray();
            Check(c => nums.Contains(c.StuNum));
        }

        private void Check(Func<ChildInfo, bool> match)
        {
            // The earlier set is captured before any item changes, so a single event can carry
            // both the old and new sets.
            ChildInfo[] old = GetChecked();
            _checking = true;
            try
            {
                foreach (ILListItem item in Items)
                    item.Checked = match(ChildOf(item));
            }
            finally
            {
                // Resetting in finally means later user changes are reported again even if setting
                // an item throws.
                _checking = false;
            }
            ChildInfo[] now = GetChecked();
            // Arrays are compared by order and reference, and an unchanged set raises no event.
            if (!old.SequenceEqual(now)) OnSelectChildrenChanged(SelectEventType.Checked, old, now);
        }

        /// <summary>
        /// 获取列表中指定点（列表的客户区坐标）处的学生；该处没有学生时为 null。
        /// </summary>
        public ChildInfo GetChildByPoint(Point point)
        {
            if (!ClientRectangle.Contains(point)) return null;
            // Items are compared in screen coordinates, so the point is converted once and each
            // visible item's rectangle is converted too. The first visible item containing the
            // point is returned.
            Point screen = PointToScreen(point);
            ILListItem item = Items.FirstOrDefault(i => i.Visible && i.RectangleToScreen(i.ClientRectangle).Contains(screen));
            return ChildOf(item);
        }

        /// <summary>
        /// 获取选中的学生。
        /// </summary>
        public ChildInfo[] GetSelect()
        {
            return ToChildren(SelectedItems);
        }

        /// <summary>
        /// 获取勾选的学生。
        /// </summary>
        public ChildInfo[] GetChecked()
        {
            return ToChildren(CheckedItems);
        }

        /// <summary>
        /// 以 ChildInfo.CurrentChildren 重新装入列表。
        /// </summary>
        public void ReloadChildren()
        {
            Items.Clear();
            foreach (ChildInfo c in ChildInfo.CurrentChildren)
            {
                // The columns are name, then student number, and Tag links the row back to its
                // ChildInfo.
                Items.Add(new[] { c.Name, c.StuNum }).Tag = c;
            }
        }
    }
}
