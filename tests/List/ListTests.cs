/*
 * Drives ILList and SDropList with real pointer and keyboard input through XInput and checks the
 * selection, check and activation events they raise. Handlers log each change as old>new item
 * texts, so one assert covers both the number of events and the sets before and after. ShowList
 * builds the shared two-column, three-row list, and each test using it disposes the form in
 * finally. The drop-list test finds its popup form by type name in Application.OpenForms and
 * disposes it separately.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Simple.Forms;
using Xunit;

namespace Tests.List
{
    /// <summary>
    /// F5 ILList 与 F6 SDropList：在 Xvfb 中的窗体里用真实的鼠标、键盘操作。
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Joins item texts with commas. An empty set gives an empty string, which produces log
        /// entries such as "&gt;甲" for a first selection.
        /// </summary>
        static string Names(IEnumerable<ILListItem> items)
        {
            return string.Join(",", items.Select(i => i.Text));
        }

        /// <summary>两列（姓名、学号）三项的列表，放在窗体中显示。</summary>
        static ILList ShowList(out Form form)
        {
            // The second column is AutoColumn, so it takes whatever the parent width leaves after
            // the fixed 100-pixel first column, as ClickCtrlShiftAndRectangleSelect checks.
            var list = new ILList { Location = new Point(10, 10), Size = new Size(260, 200), ShowColumns = true, MultiSelect = true };
            list.Columns.Add("姓名").Width = 100;
            list.Columns.Add(new ILListColumn("学号") { AutoColumn = true });
            list.Items.Add(new[] { "甲", "1" });
            list.Items.Add(new[] { "乙", "2" });
            list.Items.Add(new[] { "丙", "3" });
            form = XInput.Show(new Size(300, 240), list);
            return list;
        }

        [Fact]
        public void ClickCtrlShiftAndRectangleSelect()
        {
            Form form;
            var list = ShowList(out form);
            list.AllowDragSelect = true;
            try
            {
                var log = new List<string>();
                list.SelectedChanged += (s, e) => log.Add(Names(e.OldSelectedItems) + ">" + Names(e.NewSelectedItems));
                ILListItem a = list.Items[0], b = list.Items[1], c = list.Items[2];
                // Rows may overlap by up to 2 pixels and still count as stacked top to bottom.
                Assert.True(b.Top > a.Bottom - 3 && c.Top > b.Bottom - 3, "rows laid out top to bottom");
                Assert.Equal(list.Columns[1].Parent.Width - 100, list.Columns[1].Width);

                XInput.Click(a, 60, a.Height / 2);
                Assert.Equal(new[] { ">甲" }, log);

                log.Clear();
                // Shift+click extends the range from the anchor 甲 to 丙, selecting all three in one
                // event.
                XInput.Click(c, 60, c.Height / 2, "Shift_L");
                Assert.Equal(new[] { "甲>甲,乙,丙" }, log);

                log.Clear();
                // Ctrl+click toggles only the clicked row, so 乙 drops out and 甲 and 丙 stay
                // selected.
                XInput.Click(b, 60, b.Height / 2, "Control_L");
                Assert.Equal(new[] { "甲,乙,丙>甲,丙" }, log);
                Assert.False(b.Selected);

                // 从最后一项下方的空白处向上拖到乙的中部：框住乙和丙。
                log.Clear();
                var panel = a.Parent;
                // The press lands on the empty panel below the last row, not on an item. The box
                // then spans up to the middle of 乙, touching only 乙 and 丙, and it replaces the
                // earlier 甲,丙 selection rather than adding to it.
                XInput.MoveTo(panel, 150, c.Bottom + 20);
                XInput.Button(true);
                XInput.MoveTo(panel, 140, c.Bottom);
                XInput.MoveTo(panel, 130, b.Top + b.Height / 2);
                XInput.Button(false);
                XInput.Pump(300);
                Assert.Equal(new[] { "甲,丙>乙,丙" }, log);
                Assert.Equal("乙,丙", Names(list.SelectedItems.Cast<ILListItem>()));
                Assert.True(b.Selected && c.Selected && !a.Selected);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void ItemAndHeaderCheckBoxes()
        {
            Form form;
            var list = ShowList(out form);
            list.ShowCheckBox = true;
            list.ShowHeaderCheckBox = true;
            try
            {
                var log = new List<string>();
                list.CheckedChanged += (s, e) => log.Add(Names(e.OldCheckedItems) + ">" + Names(e.NewCheckedItems));
                // The header checkbox is found by walking the list's child controls to the one
                // whose type is named ILColumnPanel and taking its single CheckBox.
                var header = list.Controls.Cast<Control>().First(c => c.GetType().Name == "ILColumnPanel")
                    .Controls.OfType<CheckBox>().Single();
                Assert.True(header.Visible);
                ILListItem b = list.Items[1];

                // Clicking at x 8 hits the row's checkbox. It checks 乙 without selecting it, and
                // with one of three items checked the header still reads Unchecked.
                XInput.Click(b, 8, b.Height / 2);
                Assert.Equal(new[] { ">乙" }, log);
                Assert.True(b.Checked);
                Assert.Equal(CheckState.Unchecked, header.CheckState);
                Assert.Equal(0, list.SelectedItems.Count);

                log.Clear();
                // The first header click checks every item and the second clears them all, each as
                // a single CheckedChanged event.
                XInput.Click(header, 6, 6);
                Assert.Equal(new[] { "乙>甲,乙,丙" }, log);
                Assert.True(list.Items.All(i => i.Checked));
                Assert.Equal(CheckState.Checked, header.CheckState);

                log.Clear();
                XInput.Click(header, 6, 6);
                Assert.Equal(new[] { "甲,乙,丙>" }, log);
                Assert.Equal(0, list.CheckedItems.Count);
                Assert.Equal(CheckState.Unchecked, header.CheckState);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void LookupsFindOnlyTheirOwnEntries()
        {
            // 两个列表各三项；乙表末项与甲表末项的 Index 相同，却不属于甲表。
            var a = new ILList { MultiSelect = true };
            var b = new ILList { MultiSelect = true };
            foreach (var l in new[] { a, b })
            {
                l.Columns.Add("姓名");
                l.Columns.Add("学号");
                foreach (var t in new[] { "甲", "乙", "丙" }) l.Items.Add(new[] { t, "1", "2" });
                // Both lists mark their third item as checked and selected, so the two items share
                // Index and state and only their owning list tells them apart.
                l.Items[2].Checked = l.Items[2].Selected = true;
            }
            ILListItem own = a.Items[2], other = b.Items[2];
            Assert.False(a.Items.Contains(other));
            Assert.False(a.CheckedItems.Contains(other));
            Assert.False(a.SelectedItems.Contains(other));
            Assert.False(a.Columns.Contains(b.Columns[1]));
            Assert.False(own.SubItems.Contains(other.SubItems[1]));
            // Removing another list's item or sub-item must change nothing, so names and counts
            // stay as before.
            a.Items.Remove(other);
            own.SubItems.Remove(other.SubItems[1]);
            Assert.Equal("甲,乙,丙", Names(a.Items.Cast<ILListItem>()));
            Assert.Equal(2, own.SubItems.Count);

            // 不在列表里的列也能设置项文字的对齐。
            var loose = new ILListColumn("备注");
            // The column sits in a panel nested in another panel with no ILList above it. Setting
            // ItemTextAlign must still work there.
            new Panel().Controls.Add(new Panel { Controls = { loose } });
            loose.ItemTextAlign = TextAlign.Right;
        }

        [Fact]
        public void SubItemControlsFollowTheirCells()
        {
            Form form;
            var list = ShowList(out form);
            try
            {
                ILListItem a = list.Items[0];
                var box = new CheckBox { Size = new Size(14, 14) };
                var col = new ILListColumn("备注") { Width = 60 };
                list.Columns.Add(col);
                // AddControl places the checkbox on the row in the new column's cell. Removing the
                // column must hide it, and re-adding the column plus a width change must show it
                // again.
                a.SubItems.Add("备注").AddControl(box);
                list.Columns.Remove(col);
                XInput.Pump();
                Assert.False(box.Visible, "没有列的子项藏起它的控件");
                list.Columns.Add(col);
                col.Width = 70;
                XInput.Pump();
                Assert.True(box.Visible, "列回来后控件再显示出来");

                // 删去没有控件的子项，别的子项的控件留在行上；删去带控件的子项，它的控件随之离开。
                a.SubItems.Remove(a.SubItems[0]);
                // After the first removal, the sub-item holding box is at index 0, which
                // RemoveAt(0) relies on to take the box off the row.
                Assert.Same(a, box.Parent);
                a.SubItems.RemoveAt(0);
                Assert.Null(box.Parent);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void ScrollbarStaysInItsRangeAndReportsOnTheUiThread()
        {
            var bar = new ILScrollbar { Size = new Size(16, 100) };
            var form = XInput.Show(new Size(100, 120), bar);
            try
            {
                // 内容比视区矮：向下滚也停在 0。
                bar.ScrollInfo = new ILScrollInfo(100, 60);
                // Adding 120 to a position with no scrollable range must clamp at 0.
                bar.ScrollPostion += 120;
                Assert.Equal(0f, bar.ScrollPostion);

                var ui = System.Threading.Thread.CurrentThread;
                var onUi = new List<bool>();
                // With 400 of content there is room to scroll. With AsyncScroll, setting the
                // position must raise exactly one ScrollEvent, and it must arrive on the thread
                // running the form.
                bar.ScrollInfo = new ILScrollInfo(100, 400);
                bar.AsyncScroll = true;
                bar.ScrollEvent += (s, e) => onUi.Add(System.Threading.Thread.CurrentThread == ui);
                bar.ScrollPostion = 150;
                XInput.Pump(300);
                Assert.Equal(new[] { true }, onUi);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void KeysMoveSelectionAndEnterActivates()
        {
            Form form;
            var list = ShowList(out form);
            try
            {
                var active = new List<string>();
                var log = new List<string>();
                list.ItemActive += (s, e) => active.Add(e.Item.Text);
                list.SelectedChanged += (s, e) => log.Add(Names(e.OldSelectedItems) + ">" + Names(e.NewSelectedItems));
                ILListItem a = list.Items[0], c = list.Items[2];

                // 单击空白处只让面板得到焦点；还没有焦点项，Enter 不激活任何项。
                XInput.Click(a.Parent, 150, c.Bottom + 20);
                Assert.True(a.Parent.Focused);
                XInput.Key("Return");
                Assert.Empty(active);

                // Clicking 甲 focuses and selects it. Down moves both to 乙, and Return then raises
                // ItemActive for the focused item only.
                XInput.Click(a, 60, a.Height / 2);
                XInput.Key("Down");
                Assert.Equal(new[] { ">甲", "甲>乙" }, log);
                Assert.Same(list.Items[1], list.FocusedItem);
                XInput.Key("Return");
                Assert.Equal(new[] { "乙" }, active);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void DropListPopupChoosesItem()
        {
            var drop = new SDropList { Location = new Point(20, 20), Size = new Size(150, 26) };
            drop.ItemHeight = 22;
            // Items.Add takes text then value, and SelectedValue reports the value, so choosing 中班
            // logs 2.
            drop.Items.Add("大班", 3);
            drop.Items.Add("中班", 2);
            drop.Items.Add("小班", 1);
            var values = new List<object>();
            drop.SelectedIndexChanged += (s, e) => values.Add(drop.SelectedValue);
            var form = XInput.Show(new Size(300, 240), drop);
            try
            {
                XInput.Click(drop, 40, 13);
                var popup = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "SDropListFrom");
                Assert.True(popup.Visible);
                // One pixel of slack allows for rounding between the popup's top and the box's
                // bottom in screen coordinates.
                Assert.True(popup.Top >= drop.PointToScreen(new Point(0, drop.Height)).Y - 1, "popup opens below the box");
                var list = popup.Controls.OfType<ILList>().Single();
                // Three 22-pixel rows need at least 66 pixels.
                Assert.True(list.Height >= 3 * 22, "all three rows fit");

                ILListItem item = list.Items[1];
                XInput.Click(item, 30, item.Height / 2);
                Assert.Equal(new object[] { 2 }, values);
                Assert.Equal(1, drop.SelectedIndex);
                Assert.Equal("中班", drop.Text);
                Assert.False(popup.Visible);

                // 不在列表中的值：选中被清除，事件照常引发。
                drop.SelectedValue = 99;
                Assert.Equal(-1, drop.SelectedIndex);
                Assert.Null(drop.SelectedValue);
                Assert.Equal(2, values.Count);

                // 清除后再选同一行照常选中；MaxDropHeight 在关闭后仍有效；点已选中的行也关闭下拉。
                drop.MaxDropHeight = 50;
                // Each round reopens the same popup and clicks 中班. Round one reselects it after
                // the clear and raises the third event. Round two clicks the row that is already
                // selected, which closes the popup without another event, so the count stays 3.
                for (int round = 0; round < 2; round++)
                {
                    XInput.Click(drop, 40, 13);
                    Assert.True(popup.Visible);
                    Assert.True(list.Height <= 50, "第 " + (round + 1) + " 次打开高度不超过 MaxDropHeight：" + list.Height);
                    XInput.Click(item, 30, item.Height / 2);
                    Assert.False(popup.Visible, "第 " + (round + 1) + " 次点中班后下拉关闭");
                    Assert.Equal(1, drop.SelectedIndex);
                    Assert.Equal(3, values.Count);
                }
                Assert.Equal(50, drop.MaxDropHeight);
            }
            finally
            {
                form.Dispose();
                // 弹出窗体不随 SDropList 释放，关掉它以免留给后面的用例。
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "SDropListFrom").ToList())
                    f.Dispose();
            }
        }

        [Fact]
        public void DropListSelectionFollowsItsItem()
        {
            var drop = new SDropList();
            drop.Items.Add("大班", 3);
            drop.Items.Add("中班", 2);
            drop.Items.Add("小班", 1);
            // The selected index follows its item. Removing row 0 moves 小班 from index 2 to 1, and
            // inserting 托班 at 0 moves it to 2. Remove(1) is expected to remove 小班, whose value is
            // 1, which clears the selection.
            drop.SelectedIndex = 2;
            drop.Items.RemoveAt(0);
            Assert.Equal(1, drop.SelectedIndex);
            drop.Items.Insert(0, "托班", 4);
            Assert.Equal(2, drop.SelectedIndex);
            drop.Items.Remove(1);
            Assert.Equal(-1, drop.SelectedIndex);
            Assert.Null(drop.SelectedValue);
        }
    }
}
