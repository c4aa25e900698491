/*
 * Keeps a group of ISControl members of which at most one is active, and restyles them as the
 * active one changes. Clicking a member that is a Control, or setting ActiveControl, goes through
 * ActiveSelect: the old active control gets the lost style and is shifted back by the offsets,
 * then the new one gets the active style and is shifted forward. A style is a ForeColor, an
 * optional Font and an ISControlStatus snapshot copied on with SControl.CopyProperty; for an
 * SButton it also includes a MultiStatusSource image index and a tab line colour. As an
 * IExtenderProvider it gives each accepted control a designer property, CanSelector, that adds it
 * to the group or removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace Bus.Utils
{
    /// <summary>
    /// ProvideProperty makes the designer show CanSelector on every control CanExtend accepts,
    /// reading it through GetCanSelector and writing it through SetCanSelector.
    /// </summary>
    [ToolboxItem(true),ToolboxItemFilterAttribute("Simple.Forms"), ProvideProperty("CanSelector", typeof(Simple.Forms.Drawing.ISControl))]
    public class SControlSelector : Component, IExtenderProvider
    {

        Color _LostForeColor = SystemColors.GrayText;
        Simple.Forms.ISControlStatus _LostStus = new Simple.Forms.ISControlStatus();
        Color _ActiveForeColor = SystemColors.ControlLightLight;
        Simple.Forms.ISControlStatus _ActiveStus = new Simple.Forms.ISControlStatus();
        /// <summary>
        /// Used as a set of members: each value is always 1 and is never read. Adding a control
        /// that is already a key throws ArgumentException, so SetCanSelector checks ContainsKey
        /// first.
        /// </summary>
        Dictionary<Simple.Forms.Drawing.ISControl, byte> _ctrls = new Dictionary<Simple.Forms.Drawing.ISControl, byte>(4);
        /// <summary>
        /// Default index into an SButton's MultiStatusSource for the active image; the lost index,
        /// _lostMultiIndex, starts at 0.
        /// </summary>
        int _actMultiIndex = 3;
        Color _clrActSBtnTabLine = Color.White;
        Color _clrLostSBtnTabLine = Color.Gray;

        /// <summary>
        /// Only a change of membership acts: join true adds a non-member, join false removes a
        /// member, and any other call does nothing.
        /// </summary>
        public void SetCanSelector(Simple.Forms.Drawing.ISControl b, bool join)
        {
            if (!_ctrls.ContainsKey(b))
            {
                if (join)
                    Add(b);
            }
            else
                if (!join)
                    Remove(b);

        }
        public bool GetCanSelector(Simple.Forms.Drawing.ISControl b)
        {
            return _ctrls.ContainsKey(b);
        }


        [Description("获取或设置当SButton为选项卡按钮失焦时的覆盖线颜色。")]
        [Category("S按钮")]
        public Color SBtnLostTabLine
        {
            get { return _clrLostSBtnTabLine; }
            set { _clrLostSBtnTabLine = value; }
        }		

        [Description("获取或设置当SButton为选项卡按钮激活时的覆盖线颜色。")]
        [Category("S按钮")]
        public Color SBtnActiveTabLine
        {
            get { return _clrActSBtnTabLine; }
            // Reapplies the active style to the current active control at once; when none is
            // active, SetActiveStus does nothing.
            set { _clrActSBtnTabLine = value; SetActiveStus(_actSC); }
        }

        [Description("获取或设置当SButton有多态图未选择时的多态索引。")]
        [Category("S按钮")]
        public int SBtnLostStatusIndex
        {
            get { return _lostMultiIndex; }
            set { _lostMultiIndex = value; }
        }

        [Category("S按钮")]
        [Description("获取或设置当SButton有多态图激活时的多态索引。")]
        public int SBtnActiveStatusIndex
        {
            get { return _actMultiIndex; }
            set { _actMultiIndex = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Simple.Forms.ISControlStatus ActiveStatus
        {
            get { return _ActiveStus; }
            // The values are copied into the existing _ActiveStus object instead of replacing it,
            // matching the Content serialization, and are then reapplied to the active control.
            set { Simple.Forms.SControl.CopyProperty(value, _ActiveStus); SetActiveStus(_actSC); }
        }
        public Color ActiveForeColor
        {
            get { return _ActiveForeColor; }
            set { _ActiveForeColor = value; }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Simple.Forms.ISControlStatus LostStatus
        {
            get { return _LostStus; }
            set
            {
                Simple.Forms.SControl.CopyProperty(value, _LostStus);
                // Restyles every member except the active one, so the new lost look shows at once.
                foreach (var k in _ctrls)
                    if (!k.Key.Equals(_actSC))
                        SetLostStus(k.Key);
            }
        }

        public Color LostForeColor
        {
            get { return _LostForeColor; }
            set { _LostForeColor = value; }
        }

        public SControlSelector()
        {
        }


        /// <summary>
        /// Each item is keyed in _ctrls, so a duplicate throws ArgumentException. The sequence is
        /// walked several times, by foreach, GroupBy and Count, so it has to give the same items
        /// each time.
        /// </summary>
        public SControlSelector(IEnumerable<Simple.Forms.Drawing.ISControl> btns)
        {

            foreach (var b in btns)
            {
                _ctrls.Add(b, 1);
                var control = b as Control;
                if (control != null)
                    control.Click += BtnActiveClick;
            }

            // Styles are read, not applied, and only when GradientStart has exactly two distinct
            // values; the group with one member is taken as active. For example, three buttons
            // with start A and one with B: the B button becomes _actSC and is copied into
            // _ActiveStus, and the first A button is copied into _LostStus. With just two members
            // both groups have one item, so each is taken as active in turn and the later group
            // wins.
            var groups = btns.GroupBy(c => c.GradientStart);
            if (groups.Count() == 2)
                foreach (var g in groups)
                {
                    if (g.Count() == 1)
                    {
                        _actSC = (g.ToArray())[0];
                        var control = _actSC as Control;
                        Simple.Forms.SControl.CopyProperty(_actSC, _ActiveStus);
                        // A member that is not a Control has no ForeColor, so the default stays.
                        if (control != null)
                            _ActiveForeColor = control.ForeColor;
                    }
                    else
                    {
                        var first = (g.ToArray())[0];
                        Simple.Forms.SControl.CopyProperty(first, _LostStus);
                        var control = first as Control;
                        if (control != null)
                            _LostForeColor = control.ForeColor;
                    }
                }
        }

        #region IExtenderProvider 成员

        /// <summary>
        /// An ISControl that is not a Control is ignored, which matches CanExtend. Adding a control
        /// twice throws ArgumentException.
        /// </summary>
        public void Add(Simple.Forms.Drawing.ISControl c)
        {
            var control = c as Control;
            if (control != null)
            {
                _ctrls.Add(c, 1);
                control.Click += BtnActiveClick;
            }
        }

        public void Remove(Simple.Forms.Drawing.ISControl c)
        {
            // Click is unhooked only when the control really was a member, so removing a
            // non-member does nothing.
            if (_ctrls.Remove(c))
            {
                var control = c as Control;
                if (control != null)
                    control.Click -= BtnActiveClick;
            }

        }

        #endregion

        private void BtnActiveClick(object s, EventArgs e)
        {
            // A sender that is not an ISControl arrives as null, which ActiveSelect treats as
            // leaving no control active.
            ActiveSelect(s as Simple.Forms.Drawing.ISControl);
        }

        /// <summary>
        /// Sets ForeColor, then the Font if one is set, then copies the status snapshot, then the
        /// SButton parts. MultiStatusSource must have an entry at _actMultiIndex, which is 3 by
        /// default.
        /// </summary>
        private void SetActiveStus(Simple.Forms.Drawing.ISControl c)
        {
            var control = c as Control;
            if (control != null)
            {

                control.ForeColor = this.ActiveForeColor;

                if (ActiveFont != null)
                    control.Font = ActiveFont;

                Simple.Forms.SControl.CopyProperty(_ActiveStus, c);

                var sbtn = c as Simple.Forms.SButton;
                if (sbtn != null)
                {
                    if (sbtn.MultiStatusSource != null)
                        sbtn.SBackImage = sbtn.MultiStatusSource[_actMultiIndex];
                    if (sbtn.TabButton)
                        sbtn.TabOverrideLine = _clrActSBtnTabLine;
                }

            }
        }

        /// <summary>
        /// Adds the offsets; SetLostPos subtracts the same values. For example, at Location (10,20)
        /// with OffsetPosition (0,-3) the active control sits at (10,17) and returns to (10,20)
        /// when lost, provided the offsets are not changed in between.
        /// </summary>
        private void SetActivePos(Simple.Forms.Drawing.ISControl c)
        {
            var control = c as Control;
            if (control != null)
            {
                Point p;
                // An empty Point is (0,0), so a zero offset skips the Location write.
                if (!OffsetPosition.IsEmpty)
                {
                    p = control.Location;
                    p.X += OffsetPosition.X;
                    p.Y += OffsetPosition.Y;
                    control.Location = p;
                }
                if (!OffsetSize.IsEmpty)
                {
                    Size s = control.Size;
                    s.Width += OffsetSize.Width;
                    s.Height += OffsetSize.Height;
                    control.Size = s;
                }

            }
        }

        private void SetLostStus(Simple.Forms.Drawing.ISControl c)
        {
            var control = c as Control;
            if (control != null)
            {
                control.ForeColor = this.LostForeColor;

                if (this.LostFont != null)
                    control.Font = LostFont;

                Simple.Forms.SControl.CopyProperty(_LostStus, c);

                var sbtn = c as Simple.Forms.SButton;
                if (sbtn != null)
                {
                    if (sbtn.MultiStatusSource != null)
                        sbtn.SBackImage = sbtn.MultiStatusSource[_lostMultiIndex];
                    if (sbtn.TabButton)
                        sbtn.TabOverrideLine = _clrLostSBtnTabLine;
                }
            }
        }

        /// <summary>
        /// The exact inverse of SetActivePos, undoing the same offsets.
        /// </summary>
        private void SetLostPos(Simple.Forms.Drawing.ISControl c)
        {
            var control = c as Control;
            if (control != null)
            {
                Point p;
                if (!OffsetPosition.IsEmpty)
                {
                    p = control.Location;
                    p.X -= OffsetPosition.X;
                    p.Y -= OffsetPosition.Y;
                    control.Location = p;
                }
                if (!OffsetSize.IsEmpty)
                {
                    Size s = control.Size;
                    s.Width -= OffsetSize.Width;
                    s.Height -= OffsetSize.Height;
                    control.Size = s;
                }
            }
        }

        /// <summary>
        /// Index into MultiStatusSource for the lost image; it starts at 0.
        /// </summary>
        int _lostMultiIndex;
        Point _OffsetPosition;
        public Point OffsetPosition
        {
            get { return _OffsetPosition; }
            set { _OffsetPosition = value; }
        }
        Size _OffsetSize;
        public Size OffsetSize
        {
            get { return _OffsetSize; }
            set { _OffsetSize = value; }
        }
        Simple.Forms.Drawing.ISControl _actSC;
        public Simple.Forms.Drawing.ISControl ActiveControl
        {
            get { return _actSC; }
            // Goes through ActiveSelect, so styles and offsets are applied just as on a click.
            set { ActiveSelect(value); }
        }
        Simple.Forms.Drawing.ISControl _prevSC;
        /// <summary>
        /// The control most recently restyled as lost by ActiveSelect; a later selection of null
        /// keeps this value.
        /// </summary>
        public Simple.Forms.Drawing.ISControl PrevActive { get { return _prevSC; } }



        /// <summary>
        /// When null, the control's Font is left as it is; LostFont works the same way.
        /// </summary>
        public Font ActiveFont
        {
            get { return _ActiveFont; }
            set { _ActiveFont = value; }
        }

        public Font LostFont
        {
            get { return _LostFont; }
            set { _LostFont = value; }
        }
        private Font _LostFont;
        private Font _ActiveFont;

        /// <summary>
        /// 设置活动的按钮
        /// </summary>
        /// <param name="c"></param>
        public void ActiveSelect(Simple.Forms.Drawing.ISControl c)
        {
            // Re-selecting the active control does nothing, so its position and size offsets are
            // never applied twice. Passing null or a control outside the group restyles the old
            // active control as lost, makes it PrevActive and leaves no control active.
            if (_actSC != c)
            {
                if (_actSC != null)
                {
                    SetLostStus(_actSC);
                    SetLostPos(_actSC);
                    _prevSC = _actSC;
                    _actSC = null;
                }
                // Only a member gets the active style, so passing a non-member leaves _actSC null.
                if (c != null && _ctrls.ContainsKey(c))
                    if (!c.Equals(_actSC))
                    {
                        SetActiveStus(c);
                        SetActivePos(c);
                        // _actSC is set only after styling and moving, so the next ActiveSelect
                        // undoes exactly what was applied here.
                        _actSC = c;
                    }
            }
        }

        /// <summary>
        /// Both tests are needed: Add registers only Control instances, and the property is typed
        /// for ISControl.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            return extendee is Control && extendee is Simple.Forms.Drawing.ISControl;
        }
    }
}
