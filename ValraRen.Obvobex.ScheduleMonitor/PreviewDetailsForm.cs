/*
 * A borderless, 80% opaque preview window owned by a parent form shows an Item's details next to
 * the mouse cursor. The constructor shows it owned by the parent, gives focus back to the parent,
 * turns off DWM window transitions on the parent, registers itself as an application message
 * filter, caches the screen bounds and then hides itself. ShowItem can be called from any thread.
 * It fills the text box, sizes the window and picks an on-screen position, then shows or hides the
 * window. While the window is visible, wheel messages are redirected to it, and activating it
 * hands activation back to the parent.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.Connection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public partial class PreviewDetailsForm : Form, IMessageFilter
    {
        /// <summary>
        /// Owner form; it is also checked against Form.ActiveForm to decide whether the preview may
        /// show or take wheel input.
        /// </summary>
        Form _ParentForm = null;
        IObvobexForm _ParentObvobexForm = null;
        /// <summary>
        /// Set to false by the first OnActivated call, which comes from the Show call in the
        /// constructor.
        /// </summary>
        bool _IsFirstActivation = true;
        /// <summary>
        /// Screen rectangles captured once at construction and used by IsLocationAllowed.
        /// </summary>
        List<Rectangle> _ScreenBounds = null;

        const int DWMWA_TRANSITIONS_FORCEDISABLED = 3;

        [DllImport("dwmapi.dll", PreserveSig = true)]
        static extern int DwmSetWindowAttribute(IntPtr hWnd, int attr, ref int value, int attrLen);

        /// <summary>
        /// The designer-only constructor throws unless running at design time.
        /// </summary>
        [Obsolete("To be used only by designer.", true)]
        public PreviewDetailsForm()
        {
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                throw new NotImplementedException();
            }

            InitializeComponent();
        }

        public PreviewDetailsForm(Form Parent)
        {
            InitializeComponent();

            _ParentForm = Parent;
            _ParentObvobexForm = Parent as IObvobexForm;

            Opacity = 0.80;
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            ShowInTaskbar = false;

            StartPosition = FormStartPosition.Manual;

            AutoScaleMode = AutoScaleMode.None;
            Capture = false;

            // Showing with an owner keeps the preview above the parent. Focusing the parent right
            // after means the preview does not keep keyboard focus.
            Show(_ParentForm);
            _ParentForm.Focus();

            // Major version 6 or above means the OS has dwmapi.dll; without this check the
            // P/Invoke could fail on older systems.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                int trueValue = 0x01;
                DwmSetWindowAttribute(_ParentForm.Handle,
                                      DWMWA_TRANSITIONS_FORCEDISABLED,
                                      ref trueValue, 4);
            }

            Application.AddMessageFilter(this);
            // Hidden right after Show, so the window handle exists but nothing appears until
            // ShowItem decides to show it.
            Visible = false;

            _ScreenBounds = new List<Rectangle>();
            try
            {
                foreach (Screen s in Screen.AllScreens)
                {
                    _ScreenBounds.Add(s.Bounds);
                }
            }
            catch (Exception)
            {
                // If screens cannot be enumerated, a single 1920x1080 area at the origin is
                // assumed.
                _ScreenBounds.Add(new Rectangle(0, 0, 1920, 1080));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Turns parent transitions back on, but only while the parent still exists, because
            // reading Handle on a disposed form is not possible.
            if (!_ParentForm.IsDisposed && Environment.OSVersion.Version.Major >= 6)
            {
                int falseValue = 0x00;
                DwmSetWindowAttribute(_ParentForm.Handle,
                                      DWMWA_TRANSITIONS_FORCEDISABLED,
                                      ref falseValue, 4);
            }

            base.OnFormClosing(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Skips the activation caused by the constructor's Show.
            if (_IsFirstActivation)
            {
                _IsFirstActivation = false;
                return;
            }

            if (_ParentObvobexForm != null)
            {
                // Posted with BeginInvoke so the parent is activated after this activation has
                // finished, not while it is still in progress.
                this.BeginInvoke((Action)(() => { _ParentObvobexForm.SmoothActivate(); }));
                return;
            }

            if (_ParentForm != null)
            {
                this.BeginInvoke((Action)(() => { _ParentForm.Activate(); }));
                return;
            }
        }

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            if (Visible)
            {
                if (m.Msg == Constants.WM_MOUSEWHEEL)
                {
                    if (Form.ActiveForm == _ParentForm)
                    {
                        // The wheel delta is the signed high word of wParam. For 0x00780000 the
                        // shift gives 120, and the arithmetic shift of 0xFF88xxxx gives -120.
                        int delta = GetWheelDeltaWParam((int)(long)m.WParam);
                        OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
                        // Returning true consumes the message, so the parent never sees wheel
                        // input while the preview is up.
                        return true;
                    }
                }
            }
            return false;
        }

        static int GetWheelDeltaWParam(int wparam)
        {
            return (wparam >> 16);
        }

        public void ShowItem(Item Item, string ItemSubKey)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the caller waits until the UI thread has finished
                // updating the preview.
                this.Invoke((Action)(() => { this.ShowItem(Item, ItemSubKey); }));
                return;
            }

            // The preview can only appear while the parent is the active form and an item is
            // given.
            bool visible = Form.ActiveForm == _ParentForm && Item != null;
            if (visible)
            {
                try
                {
                    // RTF details take priority. DetailsLeft is the plain-text fallback, and if
                    // both are empty the window is hidden.
                    string rtf = Item.GetRtfDetails(ItemSubKey);
                    if (!string.IsNullOrEmpty(rtf))
                    {
                        if (DetailsTextBox.Rtf != rtf)
                        {
                            DetailsTextBox.Rtf = rtf;
                        }
                    }
                    else
                    {
                        string text = Item.DetailsLeft;
                        if (!string.IsNullOrEmpty(text))
                        {
                            if (DetailsTextBox.Text != text)
                            {
                                DetailsTextBox.Text = text;
                            }
                        }
                        else
                        {
                            visible = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any exception the exception text is shown, and the window stays visible.
                    DetailsTextBox.Text = ex.ToString();
                }

                if (visible)
                {
                    if (!string.IsNullOrEmpty(DetailsTextBox.Text))
                    {
                        int length = 0;
                        foreach (string line in DetailsTextBox.Text.Replace("\r", "").Split('\n'))
                        {
                            if (length < line.Length)
                            {
                                length = line.Length;
                            }
                        }
                        // The width is about 10 pixels per character of the longest line, clamped
                        // to 200–1024. For example, 30 characters gives 300, 5 gives 200 and 150
                        // gives 1024.
                        int sizeWidth = Math.Min(1024, Math.Max(200, length * 10));
                        if (Width != sizeWidth) { Width = sizeWidth; }
                    }
                    using (Graphics g = CreateGraphics())
                    {
                        // The height is the measured text height at the current width plus 64,
                        // clamped to 64–800. This is why the width must be set first.
                        int sizeHeight = Math.Min(800, Math.Max(64, 64 + (int)g.MeasureString(DetailsTextBox.Text, DetailsTextBox.Font, DetailsTextBox.Width).Height));
                        if (Height != sizeHeight) { Height = sizeHeight; }
                    }

                    // Four placements are tried in turn: below-right, below-left, above-right and
                    // above-left of the cursor, each 5 pixels away. If none fits, it falls back to
                    // below-right even if that runs off screen.
                    Point expectedLocation = new Point(Cursor.Position.X + 5, Cursor.Position.Y + 5);
                    if (!IsLocationAllowed(expectedLocation))
                    {
                        expectedLocation = new Point(Cursor.Position.X - Width - 5, Cursor.Position.Y + 5);
                        if (!IsLocationAllowed(expectedLocation))
                        {
                            expectedLocation = new Point(Cursor.Position.X + 5, Cursor.Position.Y - Height - 5);
                            if (!IsLocationAllowed(expectedLocation))
                            {
                                expectedLocation = new Point(Cursor.Position.X - Width - 5, Cursor.Position.Y - Height - 5);
                                if (!IsLocationAllowed(expectedLocation))
                                {
                                    expectedLocation = new Point(Cursor.Position.X + 5, Cursor.Position.Y + 5);
                                }
                            }
                        }
                    }
                    if (Location != expectedLocation)
                    {
                        Location = expectedLocation;
                    }
                }
            }
            if (Visible != visible)
            {
                Visible = visible;
            }
        }

        bool IsLocationAllowed(Point ExpectedLocation)
        {
            foreach (Rectangle r in _ScreenBounds)
            {
                // Both the top-left corner and the corner offset by Size must lie in the same
                // screen. Rectangle.Contains excludes the right and bottom edges, so for a
                // 1920x1080 screen a window at (1700,500) with size 300x200 reaches (2000,700) and
                // is rejected.
                if (r.Contains(ExpectedLocation) && r.Contains(ExpectedLocation + this.Size))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
