/*
 * Keeps a borderless, semi-transparent window laid over part of a parent form as a coloured
 * highlight, placed where callers ask through Update. The constructor shows it with the parent as
 * owner, returns focus to the parent and registers the overlay as an application-wide message
 * filter, which Dispose removes again. While visible over the active parent, it takes mouse-wheel
 * messages and raises them as its own MouseWheel events. When the user activates it, it hands
 * activation straight back to the parent.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    // Found on StackOverflow : https://stackoverflow.com/questions/78103/how-do-you-make-a-transparent-always-on-top-window-with-a-picture-and-transpare/2255111#2255111
    internal class Plexiglass: Form , IMessageFilter
	{
		/// <summary>
		/// Null when the parent does not implement IObvobexForm; OnActivated then falls back to
		/// plain Activate on _ParentForm.
		/// </summary>
		private Connection.IObvobexForm _ParentObvobexForm;
		private Form _ParentForm;

		private const int DWMWA_TRANSITIONS_FORCEDISABLED = 3;
		
		[DllImport("dwmapi.dll", PreserveSig = true, SetLastError = false)]
		private static extern int DwmSetWindowAttribute(IntPtr hWnd, int attr, ref int value, int attrLen);

        /// <summary>
        /// The first Activated event is skipped; only later activations, such as a click on the
        /// overlay, hand focus back to the parent.
        /// </summary>
        private bool _IsFirstActivation = true;

        public Plexiglass(Form Parent, Color PlexiColor, double Opacity)
		{
            _ParentForm = Parent;
            _ParentObvobexForm = Parent as Connection.IObvobexForm;
			this.BackColor = PlexiColor;
			this.Opacity = Opacity;
			this.FormBorderStyle = FormBorderStyle.None;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.AutoScaleMode = AutoScaleMode.None;
			// Parent's client origin in screen coordinates, since an owned top-level form is
			// positioned on the screen, not inside the parent.
			this.Location = _ParentForm.PointToScreen(Point.Empty);
			this.Capture = false;
			// Showing with the parent as owner keeps the overlay above that parent; focus is then
			// returned to the parent.
			Show(_ParentForm);
			_ParentForm.Focus();
			if (System.Environment.OSVersion.Version.Major >= 6)
			{
                int v = 1;
				// Disables DWM transition animations on the parent window; the last argument is
				// the byte size of the int value.
				DwmSetWindowAttribute(_ParentForm.Handle, DWMWA_TRANSITIONS_FORCEDISABLED, ref v, 4);
			}
			Application.AddMessageFilter(this);
		}

		protected override void Dispose(bool disposing)
		{
			// The filter added in the constructor would otherwise keep this overlay alive.
			Application.RemoveMessageFilter(this);
			base.Dispose(disposing);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// hack to fix aero effect when the window closes
			if (!_ParentForm.IsDisposed && System.Environment.OSVersion.Version.Major >= 6)
			{
                // Reached only while the parent is alive; reading Handle on a disposed form would
                // throw ObjectDisposedException.
                int v = 1;
				DwmSetWindowAttribute(_ParentForm.Handle, DWMWA_TRANSITIONS_FORCEDISABLED, ref v, 4);
			}
			base.OnFormClosing(e);
		}

		protected override void OnActivated(System.EventArgs e)
		{
            if (_IsFirstActivation)
            {
                _IsFirstActivation = false;
            }
            else
            {
                if (_ParentObvobexForm != null)
                {
                    // BeginInvoke defers the call until the current activation message has been
                    // processed, so activation moves back to the parent afterwards rather than
                    // inside the overlay's own activation.
                    this.BeginInvoke(new Action(() =>
                    {
                        _ParentObvobexForm.SmoothActivate();
                    }));
                }
                else if (_ParentForm != null)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        _ParentForm.Activate();
                    }));
                }
            }
		}

		public bool PreFilterMessage(ref Message m)
		{
			// Only consumed while the overlay is visible and the parent is active, so wheel input
			// in other forms is not affected.
			if (this.Visible && m.Msg == Constants.WM_MOUSEWHEEL && Form.ActiveForm == _ParentForm)
			{
				// Casting through long first keeps a 64-bit WParam from overflowing the
				// IntPtr-to-int conversion; only the low 32 bits are kept.
				int move = GetWheelDeltaWParam((int)(long)m.WParam);
				// The wheel input is replayed as this overlay's own MouseWheel event; returning
				// true removes the message so no other window receives it.
				this.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, move));
				return true;
			}
			return false;
		}

		static int GetWheelDeltaWParam(int wparam)
		{
			// The wheel delta sits in the high word of wParam and the arithmetic shift keeps its
			// sign, so 0x00780000 gives 120 and 0xFF880000, negative as an int, gives -120.
			return wparam >> 16;
		}

		public void Update(bool ExpectedVisible)
		{
            // The overlay is shown only while its parent is the application's active form; Visible
            // is written only when it changes, avoiding needless show and hide.
            ExpectedVisible = ExpectedVisible && Form.ActiveForm == _ParentForm; 
			if (Visible != ExpectedVisible)
			{
				this.Visible = ExpectedVisible;
			}
		}

		public void Update(bool ExpectedVisible, Rectangle CliRect, int ExpectedLeft, int ExpectedTop, int ExpectedWidth, int ExpectedHeight)
		{
            ExpectedVisible = ExpectedVisible && Form.ActiveForm == _ParentForm;
            // Hiding takes priority: clipping is skipped, but the block below still writes the
            // unclipped position and size along with Visible = false.
            if (Visible == true && ExpectedVisible == false)
            {
                this.Visible = ExpectedVisible;
            }
            else
            {
                // Adapt size & position to parent control 
                if (ExpectedTop < CliRect.Top)
                {
                    // The box is clipped to CliRect: with CliRect.Top 10, ExpectedTop 5 and a
                    // height of 20, the height becomes 15 and the top becomes 10.
                    ExpectedHeight = ExpectedHeight - (CliRect.Top - ExpectedTop);
                    ExpectedTop = CliRect.Top;
                }
                if (ExpectedLeft < CliRect.Left)
                {
                    ExpectedWidth = ExpectedWidth - (CliRect.Left - ExpectedLeft);
                    ExpectedLeft = CliRect.Left;
                }
                if (ExpectedTop + ExpectedHeight >= CliRect.Bottom)
                {
                    // With CliRect.Bottom 100, a top of 90 and a height of 20, the height is cut
                    // to 10.
                    ExpectedHeight = CliRect.Bottom - ExpectedTop;
                }
                if (ExpectedLeft + ExpectedWidth >= CliRect.Right)
                {
                    ExpectedWidth = CliRect.Right - ExpectedLeft;
                }
                if (ExpectedWidth <= 0 || ExpectedHeight <= 0)
                {
                    // A box clipped away entirely is hidden rather than given a zero or negative
                    // size.
                    ExpectedVisible = false;
                }
            }
			
			// The setters run only when something differs, so repeated calls with the same values
			// cause no moves or repaints.
			if (this.Width != ExpectedWidth || this.Height != ExpectedHeight
				|| this.Top != ExpectedTop || this.Left != ExpectedLeft
				|| this.Visible != ExpectedVisible)
			{
				this.Width = ExpectedWidth;
				this.Height = ExpectedHeight;
				this.Top = ExpectedTop;
				this.Left = ExpectedLeft;
				this.Visible = ExpectedVisible;
			}
		}
	}
}
