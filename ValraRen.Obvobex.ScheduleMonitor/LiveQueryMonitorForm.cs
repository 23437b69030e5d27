/*
 * Shows a periodically refreshed schedule of running queries for one database connection, and can
 * write trace files or replay them. RefreshTimer drives monitoring: the first tick builds a
 * ScheduleControl around the shared LiveQueryMonitorLoader, and later ticks move its time window,
 * then reload and paint it. Opening a trace builds or reuses the same control and locks the
 * monitoring settings. Hover events from the control reach ObjectUnderMouseChanged, which fills
 * the legend, the detail labels and the coloured statement pane. The host-facing methods pass
 * events on to the control and swallow any exception, so calls made before the control exists end
 * quietly.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using ValraRen.Obvobex.ScheduleMonitor.Resources;

namespace ValraRen.Obvobex.ScheduleMonitor
{
	public partial class LiveQueryMonitorForm : Form, IObvobexFeature, IObvobexForm
	{
		private readonly DatabaseConnection _DbConnection;
		private LiveQueryMonitorLoader _LiveQueryMonitorLoader;
		private ScheduleControl _ScheduleControl;
		/// <summary>
		/// True between ResizeBegin and ResizeEnd, so the control is laid out once after a drag
		/// rather than on every intermediate size.
		/// </summary>
		private bool _IsLongRunningResize;
		/// <summary>
		/// Null means the "Infinity" history choice, where the window starts at _StartDate instead
		/// of a fixed span before now.
		/// </summary>
		private TimeSpan? _Duration;
		private DateTime _StartDate;
		private DateTime _EndDate;
		/// <summary>
		/// The last hovered row, item and sub key, kept so repeated hover events for the same
		/// object do nothing.
		/// </summary>
		private Row _LastRow;
		private Item _LastItem;
		private string _LastItemSubKey;
		/// <summary>
		/// SQL text of the query now shown, so the statement pane is rebuilt and recoloured only
		/// when the text changes.
		/// </summary>
		private string _LastQuery;
		/// <summary>
		/// Null means no trace output; it is handed to the control on every tick after the first.
		/// </summary>
		private string _TraceFile;
		private bool _EnableDisplay;

		public LiveQueryMonitorForm(DatabaseConnection DbConnection)
		{
			InitializeComponent();
			Icon = Resources.Resources.TheEye;

			_DbConnection = DbConnection;

			Text = string.Format("Live Query Monitor on {0}", _DbConnection.Name);
			QueryDetailsLeftLabel.Text = QueryDetailsRightLabel.Text = QueryStatementTextBox.Text = string.Empty;

			_EndDate = DateTime.Now;
			_EnableDisplay = true;
			_TraceFile = null;

			// Setting the index raises OutputComboBox_SelectedIndexChanged, whose case 0 selects
			// display only with no trace file.
			OutputComboBox.SelectedIndex = 0;
			// Index 0 is a string and the rest are TimeSpans, so the handlers cast only when the
			// index is above 0; the designer's format shows a span of 15 minutes as "0h 15m".
			HistoryComboBox.Items.Add("Infinity");
			HistoryComboBox.Items.Add(new TimeSpan(0, 1, 0));
			HistoryComboBox.Items.Add(new TimeSpan(0, 5, 0));
			HistoryComboBox.Items.Add(new TimeSpan(0, 15, 0));
			HistoryComboBox.Items.Add(new TimeSpan(0, 30, 0));
			HistoryComboBox.Items.Add(new TimeSpan(1, 0, 0));
			HistoryComboBox.Items.Add(new TimeSpan(2, 0, 0));
			HistoryComboBox.Items.Add(new TimeSpan(4, 0, 0));
			HistoryComboBox.Items.Add(new TimeSpan(8, 0, 0));
			HistoryComboBox.SelectedIndex = 0;

			// The index was just set to 0, so this always leaves _Duration null; it mirrors
			// HistoryComboBox_SelectedIndexChanged.
			if (HistoryComboBox.SelectedIndex > 0)
				_Duration = (TimeSpan)HistoryComboBox.Items[HistoryComboBox.SelectedIndex];
			else
				_Duration = null;
		}

		private void RunningQueriesForm_Load(object sender, EventArgs e)
		{
			// When hosted inside another control, the form takes that parent's client area.
			if (Parent != null)
				Size = Parent.ClientSize;

			// Fixed origin of the window while history is "Infinity".
			_StartDate = DateTime.Now;
			_LiveQueryMonitorLoader = new LiveQueryMonitorLoader();
			ZoomTrackBar.Value = _LiveQueryMonitorLoader.DisplayHeight;

			MonitorCheckBox.Image = Resources.Resources.Monitor;

			// Applies the default of 2 seconds, giving a 2000 ms interval before monitoring is
			// started.
			RefreshIntervalNumericUpDown_ValueChanged(sender, e);
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hWnd, // handle to destination window 
			int wMsg, // message
			bool wParam, // first message parameter 
			int lParam // second message parameter
		);

		private const int WM_SETREDRAW = 11;

		/// <summary>
		/// Suspends painting of the whole form so a batch of changes appears in one repaint; each
		/// call must be matched by EnableRefresh.
		/// </summary>
		private void DisableRefresh()
		{
			SendMessage(Handle, WM_SETREDRAW, false, 0);
		}

		private void EnableRefresh(bool RefreshNow = false)
		{
			// Enables drawing and optionally refreshes the form
			SendMessage(Handle, WM_SETREDRAW, true, 0);
			if (RefreshNow)
				Refresh();
		}

		/// <summary>
		/// These forwarders call the control without a null check; before the first tick or opened
		/// trace the resulting exception is caught and ignored, as is any failure inside the
		/// control.
		/// </summary>
		public void SmoothActivate(Form ParentForm)
		{
			try
			{
				_ScheduleControl.SmoothActivate(ParentForm);
			}
			catch (Exception) { }
		}

		public void FormActivated(Form ParentForm)
		{
			try
			{
				_ScheduleControl.FormActivated(ParentForm);
			}
			catch (Exception) { }
		}

		public void FormDeactivated(Form ParentForm)
		{
			try
			{
				_ScheduleControl.FormDeactivated(ParentForm);
			}
			catch (Exception) { }
		}

		public void Resized(Form ParentForm)
		{
			try
			{
				_ScheduleControl.Resized(ParentForm);
			}
			catch (Exception) { }
		}

		public void Shown(Form ParentForm, bool HideOtherFeatures)
		{
			try
			{
				_ScheduleControl.Shown(ParentForm, HideOtherFeatures);
			}
			catch (Exception) { }
		}

		public void Hidden(Form ParentForm)
		{
			try
			{
				_ScheduleControl.Hidden(ParentForm);
			}
			catch (Exception) { }
		}

		public bool ProcessCmdKey(Form ParentForm, ref System.Windows.Forms.Message Msg, Keys KeyData)
		{
			// Before the first monitored tick or an opened trace there is nothing to handle keys.
			return _ScheduleControl != null && _ScheduleControl.ProcessCmdKey(ParentForm, ref Msg, KeyData);
		}

		private void LiveQueryMonitorForm_Activated(object sender, EventArgs e)
		{
			try
			{
				_ScheduleControl?.FormActivated(this);
			}
			catch (Exception) { }
		}

		private void LiveQueryMonitorForm_Deactivate(object sender, EventArgs e)
		{
			try
			{
				_ScheduleControl?.FormDeactivated(this);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Skipped while a drag is in progress; ResizeEnd then clears the flag and resizes once.
		/// </summary>
		private void LiveQueryMonitorForm_ClientSizeChanged(object sender, EventArgs e)
		{
			try
			{
				if (_IsLongRunningResize)
					return;

				_ScheduleControl?.Resized(this);
			}
			catch (Exception) { }
		}

		private void LiveQueryMonitorForm_ResizeBegin(object sender, EventArgs e)
		{
			try
			{
				_IsLongRunningResize = true;
			}
			catch (Exception) { }
		}

		private void LiveQueryMonitorForm_ResizeEnd(object sender, EventArgs e)
		{
			try
			{
				_IsLongRunningResize = false;
				_ScheduleControl?.Resized(this);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Returns false when there is no control or it throws, and base.ProcessCmdKey is not
		/// called.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message Msg, Keys KeyData)
		{
			try
			{
				if (_ScheduleControl != null)
					return _ScheduleControl.ProcessCmdKey(this, ref Msg, KeyData);
			}
			catch (Exception) { }
			return false;
		}

		public void SmoothActivate()
		{
			_ScheduleControl.SmoothActivate(this);
			Activate();
		}

		public void ObjectUnderMouseChanged(object Sender, ScheduleControl.ObjectUnderMouseEventArgs Args)
		{
			var row = Args.Row;
			var item = Args.Item;
			var itemSubKey = Args.ItemSubKey;

			// Compared by reference, plus the sub key by value, so mouse movement within one
			// object causes no redraw.
			if (ReferenceEquals(_LastRow, row) && ReferenceEquals(_LastItem, item) && itemSubKey == _LastItemSubKey)
				return;

			_LastRow = row;
			_LastItem = item;
			_LastItemSubKey = itemSubKey;

			int actId;
			RunningQueryItem query = null;
			// Only a sub key that parses as an integer leads to a lookup by the item's start and
			// that id; a null or non-numeric key leaves query null and hides the statement pane.
			if (int.TryParse(itemSubKey, out actId))
				query = itemSubKey == null ? null : _LiveQueryMonitorLoader.GetQuery(item.Start, actId);

			// Redraw stays off until EnableRefresh(true) below, so collapsing panels and
			// recolouring show as one repaint.
			DisableRefresh();

			if (item != null)
			{
				var legendDetails = item.RtfDetails;

				// Empty RTF keeps the previous legend text while the legend panel is still shown.
				if (!string.IsNullOrEmpty(legendDetails))
				{
					LegendRichTextBox.Rtf = legendDetails;
				}

				LegendSplitContainer.Panel1Collapsed = false;
			}
			else
			{
				LegendSplitContainer.Panel1Collapsed = true;
			}

			if (query != null)
			{
				QueryDetailsLeftLabel.Text = query.DetailsLeft;
				QueryDetailsRightLabel.Text = query.DetailsRight;
				// The right detail panel collapses when its label is empty, and the strip's height
				// fits the taller of the two auto-sized labels.
				DetailSplitContainer.Panel2Collapsed = string.IsNullOrEmpty(QueryDetailsRightLabel.Text);
				DetailSplitContainer.Height = Math.Max(QueryDetailsLeftLabel.Height, QueryDetailsRightLabel.Height);

				var queryDetails = query.RtfDetails;

				if (_LastQuery != query.SqlQuery)
				{
					// Resetting the font and colouring the whole text first clears the styles left
					// by the previous query's tokens.
					QueryStatementTextBox.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
					QueryStatementTextBox.Text = query.FormattedQuery;
					QueryStatementTextBox.SelectionStart = 0;
					QueryStatementTextBox.SelectionLength = QueryStatementTextBox.Text.Length;
					QueryStatementTextBox.SelectionColor = ForeColor;
					QueryStatementTextBox.SelectionFont = QueryStatementTextBox.Font;

					if (query.Tokens != null)
					{
						foreach (var token in query.Tokens.Values)
						{
							QueryStatementTextBox.SelectionStart = token.Start;
							// Token End is inclusive, so Start 7 and End 12 select 6 characters;
							// each token's font keeps the current face and takes the token's
							// style.
							QueryStatementTextBox.SelectionLength = (token.End - token.Start) + 1;
							QueryStatementTextBox.SelectionColor = token.Color;
							QueryStatementTextBox.SelectionFont = new Font(QueryStatementTextBox.SelectionFont, token.FontStyle);
						}
					}

					// Collapses the selection to the start so no text is left highlighted.
					QueryStatementTextBox.SelectionStart = 0;
					QueryStatementTextBox.SelectionLength = 0;
				}

				LegendSplitContainer.Panel2Collapsed = false;
			}
			else
			{
				LegendSplitContainer.Panel2Collapsed = true;
			}

			// Becomes null when nothing is hovered, so the next query is always rendered afresh.
			_LastQuery = query?.SqlQuery;
			EnableRefresh(true);
		}

		private void RunningQueriesForm_Resize(object sender, EventArgs e)
		{
			if (_IsLongRunningResize)
				return;

			if (_ScheduleControl != null)
				_ScheduleControl.Resized(this);
		}

		private void MonitorCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			RefreshTimer.Enabled = MonitorCheckBox.Checked;
			// Output choice and trace opening are disabled while monitoring, so the trace target
			// cannot change mid-run.
			OutputComboBox.Enabled = OpenTraceButton.Enabled = !MonitorCheckBox.Checked;
		}

		private void RefreshIntervalNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			// Seconds to milliseconds; the 1–3600 range gives 1000 to 3,600,000 ms.
			RefreshTimer.Interval = ((int)RefreshIntervalNumericUpDown.Value) * 1000;
			MonitorCheckBox.Focus();
		}

		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			// Guards against a tick that was already queued when the box was unchecked.
			if (!MonitorCheckBox.Checked)
				return;

			// The timer is stopped during the work and restarted afterwards, so the next interval
			// counts from the end of this refresh.
			RefreshTimer.Stop();
			_EndDate = DateTime.Now;

			// With 15 minutes of history the window is now minus 15 minutes to now; with
			// "Infinity" it runs from the load time.
			var startDate = _Duration.HasValue ? _EndDate.Add(-_Duration.Value) : _StartDate;

			if (_EnableDisplay)
				DisableRefresh();

			// The first tick only builds the control with the current window and puts it at the
			// front of the panel; later ticks pass the trace path and new window, then reload and
			// paint with _EnableDisplay as the display flag.
			if (_ScheduleControl == null)
			{
				_ScheduleControl = new ScheduleControl(_DbConnection, _LiveQueryMonitorLoader, startDate, _EndDate,
					ScheduleType.LiveQueryMonitor, null, false);
				_ScheduleControl.Dock = DockStyle.Fill;
				QuerySplitContainer.Panel1.Controls.Add(_ScheduleControl);
				QuerySplitContainer.Panel1.Controls.SetChildIndex(_ScheduleControl, 0);
				_ScheduleControl.ObjectUnderMouseChanged += ObjectUnderMouseChanged;
				_ScheduleControl.SetSplitterDistance(220);
			}
			else
			{
				_ScheduleControl.TraceFile = _TraceFile;
				_ScheduleControl.UpdateStartDateEndDate(startDate, _EndDate);
				_ScheduleControl.LoadAndPaint(true, _EnableDisplay, true);
			}

			if (_EnableDisplay)
				EnableRefresh(true);

			RefreshTimer.Start();
		}

		private void HistoryComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 ("Infinity") clears the span; the change is used from the next tick.
			if (HistoryComboBox.SelectedIndex > 0)
				_Duration = (TimeSpan)HistoryComboBox.SelectedItem;
			else
				_Duration = null;
			MonitorCheckBox.Focus();
		}

		private void ZoomTrackBar_Scroll(object sender, EventArgs e)
		{
			_LiveQueryMonitorLoader.DisplayHeight = ZoomTrackBar.Value;
			MonitorCheckBox.Focus();
		}

		private void OutputComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// For cases 1 and 2, cancelling the save dialog leaves the earlier _EnableDisplay and
			// _TraceFile unchanged.
			switch (OutputComboBox.SelectedIndex)
			{
				// Live Display
				case 0:
					_EnableDisplay = true;
					_TraceFile = null;
					break;

				// Live Display and Trace output
				case 1:
					if (SaveTraceFileDialog.ShowDialog() == DialogResult.OK)
					{
						_EnableDisplay = true;
						_TraceFile = SaveTraceFileDialog.FileName;
					}
					break;

				// Trace output only
				case 2:
					if (SaveTraceFileDialog.ShowDialog() == DialogResult.OK)
					{
						_EnableDisplay = false;
						_TraceFile = SaveTraceFileDialog.FileName;
					}
					break;
			}

		}

		private void OpenTraceButton_Click(object sender, EventArgs e)
		{
			if (OpenTraceFileDialog.ShowDialog() == DialogResult.OK)
			{
				if (_ScheduleControl == null)
				{
					_EndDate = DateTime.Now;

					var startDate = _Duration.HasValue ? _EndDate.Add(-_Duration.Value) : _StartDate;

					_ScheduleControl = new ScheduleControl(_DbConnection, _LiveQueryMonitorLoader, startDate, _EndDate,
						ScheduleType.LiveQueryMonitor, null, false);
					_ScheduleControl.Dock = DockStyle.Fill;
					QuerySplitContainer.Panel1.Controls.Add(_ScheduleControl);
					QuerySplitContainer.Panel1.Controls.SetChildIndex(_ScheduleControl, 0);
					_ScheduleControl.ObjectUnderMouseChanged += ObjectUnderMouseChanged;
					_ScheduleControl.LoadFromXml(OpenTraceFileDialog.FileName);
					_ScheduleControl.SetSplitterDistance(220);
				}
				else
				{
					_ScheduleControl.LoadFromXml(OpenTraceFileDialog.FileName);
					_ScheduleControl.LoadAndPaint(false, true, true);
				}

				// After a trace is opened, monitoring and output settings stay disabled, while the
				// open button remains usable for further traces.
				RefreshIntervalNumericUpDown.Enabled = HistoryComboBox.Enabled = MonitorCheckBox.Enabled =
					OutputComboBox.Enabled = false;

				// The form switches to whatever loader the control now holds; the zoom bar is
				// synchronised only when it is a LiveQueryMonitorLoader, otherwise the field is
				// left null.
				_LiveQueryMonitorLoader = _ScheduleControl.Loader as LiveQueryMonitorLoader;
				if (_LiveQueryMonitorLoader != null)
					ZoomTrackBar.Value = _LiveQueryMonitorLoader.DisplayHeight;
			}
		}

	}
}
