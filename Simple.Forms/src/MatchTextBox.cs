/*
 * A TextBox that checks its text against an optional regular expression and either rejects
 * keystrokes or flags bad text when focus leaves. While IsKeyMatch is true, ProcessKeyMessage
 * drops any typed character whose result would not match; while it is false, typing is free and
 * OnLostFocus shows a red owner-drawn tooltip and turns the text red. MustInput adds a red
 * asterisk inside the box when it is left empty, and OnGotFocus clears both marks. IsKeyMatch and
 * MustInput are stored as the presence of _alertTip and _labX, so setting them creates or drops
 * those objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Simple.Forms
{
    public class MatchTextBox:TextBox
    {
        public MatchTextBox()
        {
        }

        public MatchTextBox(string matchPattern, RegexOptions options)
            : this()
        {
            // An invalid pattern makes the Regex constructor throw ArgumentException.
            _patText = new Regex(matchPattern, options);
        }

        public MatchTextBox(string matchPattern)
            : this()
        {
            _patText = new Regex(matchPattern);
        }

        private Regex _patText;

        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string Parttern
        {
            get { return _patText == null ? string.Empty : _patText.ToString(); }
            set
            {
                // A new pattern keeps the current options, while null removes the regex, which
                // turns off both key filtering and focus-loss checking.
                if (_patText != null && value != null)
                    _patText = new Regex(value, _patText.Options);
                else
                    if (value != null)
                        _patText = new Regex(value);
                    else
                        _patText = null;
            }
        }

        public RegexOptions RegexOptions
        {
            get { return _patText == null ? RegexOptions.None : _patText.Options; }
            set
            {
                // Options set while there is no pattern are discarded, so Parttern has to be set
                // first.
                if (_patText != null)
                    _patText = new Regex(_patText.ToString(), value);
            }
        }

        ToolTip _alertTip;
        public bool IsKeyMatch
        {
            get { return _alertTip == null; }
            // Setting the value it already has does nothing; only a change creates or drops the
            // tooltip.
            set
            {
                if (IsKeyMatch && !value)
                {
                    _alertTip = new ToolTip();
                    _alertTip.OwnerDraw = true;
                    _alertTip.ForeColor = Color.Red;
                    _alertTip.Draw += _alertTip_Draw;
                }
                else
                    if (!IsKeyMatch && value)
                    {
                        _alertTip.Draw -= _alertTip_Draw;
                        _alertTip = null;
                    }
            }
        }

        void _alertTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();
            // Drawing by hand lets the tooltip text use the red ForeColor, placed at (2,2) inside
            // the tip.
            TextRenderer.DrawText(e.Graphics, e.ToolTipText, e.Font, new Point(2, 2), _alertTip.ForeColor);
        }

        /// <summary>
        /// Used as a string.Format pattern with the text as {0}. For example, "'{0}' is not a
        /// number" with text "ab" shows "'ab' is not a number"; literal braces must be doubled.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string InvalidText { get; set; }

        /// <summary>
        /// Shown in place of InvalidText when MustInput is set and the box is empty.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string EmptyText { get; set; }

        Label _labX;
        public bool MustInput
        {
            get { return _labX != null; }
            set
            {
                if (!MustInput && value)
                {
                    // The label is only created here; OnLostFocus adds it to Controls when the box
                    // is left empty.
                    _labX = new Label { Text = "*", ForeColor = System.Drawing.Color.Red };
                }
                else
                    if (MustInput && !value)
                    {
                        if (_labX.Parent == this)
                            this.Controls.Remove(_labX);
                        _labX = null;
                    }
            }
        }

        /// <summary>
        /// With a pattern, non-empty text gives the regex result, and empty text passes only when
        /// MustInput is off. Without a pattern, text passes unless MustInput is on and the box is
        /// empty. For example, with "^\d+$" and MustInput off, "" passes and "12a" fails.
        /// </summary>
        public bool IsMatch
        {
            get
            {
                bool isMatch = false;
                if (_patText != null && this.Text.Length > 0)
                    isMatch = _patText.IsMatch(this.Text);
                else
                    if (_patText == null && (!MustInput || this.Text.Length > 0))
                        isMatch = true;
                    else
                        if (MustInput && this.Text.Length < 1)
                            isMatch = false;
                        else
                            if (!MustInput && this.Text.Length < 1)
                                isMatch = true;
                return isMatch;
            }
        }

        protected override bool ProcessKeyMessage(ref Message m)
        {
            // 258 is WM_CHAR. The candidate text is built from the current text and selection as
            // if the key were applied. If the pattern rejects it, the message is dropped. For
            // example, with "^\d*$", typing 'a' into "12" gives "12a", and the key is discarded.
            // Typing is only filtered while IsKeyMatch is true. Characters 1, 3, 22, 24 and 26
            // come from Ctrl+A, C, V, X and Z; these shortcuts pass through unchecked.
            if (m.Msg == 258 && IsKeyMatch && _patText != null && Array.IndexOf(new[] { 1, 3, 22, 24, 26 }, m.WParam.ToInt32()) < 0)//WM_CHAR
            {
                var newText = this.Text;
                // Character 8 is Backspace: it deletes the selection or the character before the
                // caret, and at position 0 the text is checked unchanged.
                if (m.WParam.ToInt32() == 8)
                {
                    if (this.SelectionLength > 0)
                        newText = newText.Remove(this.SelectionStart, this.SelectionLength);
                    else
                        if (this.SelectionStart > 0)
                            newText = newText.Remove(this.SelectionStart - 1, 1);
                }
                else
                {
                    var pressKey = (char)m.WParam.ToInt32();
                    if (this.SelectionLength > 0)
                        newText = newText.Remove(this.SelectionStart, this.SelectionLength);
                    // The typed character replaces any selection. For example, "1234" with "23"
                    // selected and '9' typed gives "194".
                    newText = newText.Insert(this.SelectionStart, pressKey.ToString());
                }
                // Returning true marks the message as handled, so the character never reaches the
                // box.
                if (!_patText.IsMatch(newText))
                    return true;//不处理输入项 Keys. None 
            }
            return base.ProcessKeyMessage(ref m);
        }

        /// <summary>
        /// Holds the colour in use before the text was painted red, so OnGotFocus can put it back.
        /// </summary>
        Color _defColor = SystemColors.WindowText;

        protected override void OnLostFocus(EventArgs e)
        {
            if (MustInput && this.TextLength < 1)
            {
                // The asterisk goes 12 pixels from the right edge at the top, as a child of the
                // box itself.
                _labX.Location = new Point(this.Width - 12, 1);
                this.Controls.Add(_labX);
                _labX.Show();
            }
            // With no pattern no alert is shown, even when the box is empty; only the asterisk
            // marks it.
            if (!IsKeyMatch && !string.IsNullOrEmpty(InvalidText) && _patText != null && !IsMatch)
            {
                if (MustInput && !string.IsNullOrEmpty(EmptyText) && string.IsNullOrEmpty(this.Text))
                    _alertTip.Show(EmptyText, this, 0, 0);
                else
                    _alertTip.Show(string.Format(InvalidText, this.Text), this, 0, 0);
                _defColor = this.ForeColor;
                this.ForeColor = Color.Red;
            }
            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // The alert state is recognised by the text being red, and only then is the tooltip
            // hidden and the colour restored.
            if (!IsKeyMatch)
                if (this.ForeColor.Equals(Color.Red))
                {
                    _alertTip.Hide(this);
                    this.ForeColor = _defColor;
                }
            if (MustInput && _labX.Visible)
            {
                _labX.Hide();
                this.Controls.Remove(_labX);
            }
            base.OnGotFocus(e);
        }
    }
}
