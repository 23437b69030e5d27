/*
 * Toolbar user control that holds the date range pickers, the predefined-interval menu, manual and
 * timed refresh, feature toggles, zoom, highlight and preview buttons, and a time-cursor readout.
 * It reads nothing itself; every button or picker change either writes a setting to
 * CustomRegistry, raises one of its events for the host to act on, or both. Menu_Load restores all
 * settings while _Ready is false, so the Click and ValueChanged handlers triggered by that restore
 * return early and raise nothing. Feature toggles only persist the choice and tint the Refresh
 * button; the tint is cleared by any refresh path.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
	using System;

	using System.Drawing;
	using System.Windows.Forms;

	public partial class Menu : UserControl
	{
		/// <summary>
		/// Set to the current time by the constructor and replaced by LastRefreshDateChanged or the
		/// LastRefreshDate setter.
		/// </summary>
		DateTime _LastRefreshDate;
		/// <summary>
		/// One timer interval after the moment auto refresh was enabled or last ticked, and null
		/// while auto refresh is off. With the designer's 60000 ms interval this is one minute
		/// ahead.
		/// </summary>
		DateTime? _NextExpectedRefreshDate = null;
		/// <summary>
		/// Gate checked first by every handler: false from construction until Menu_Load finishes,
		/// so control changes made while restoring settings are not treated as user actions.
		/// </summary>
		Boolean _Ready = false;

		/// <summary>
		/// Red at alpha 64 of 255, a faint tint painted on the Refresh button when the shown data
		/// no longer matches the chosen options or dates.
		/// </summary>
		Color _NeedToRefreshColor = Color.FromArgb(64, Color.Red);


		/// <summary>
		/// Events raised with no payload are forwarded with the sender and EventArgs of the button
		/// that was clicked, so handlers see the toolbar item rather than this control as sender.
		/// </summary>
		public event EventHandler ManageConnectionHandler;
		public event EventHandler RefreshHandler;
		public event EventHandler<DateChangeEventArgs> FrameDateChangeHandler;
		public event EventHandler ZoomFitHandler;
		public event EventHandler ZoomPlusHandler;
		public event EventHandler ZoomMinusHandler;
		public event EventHandler<HighlightSelectedItemsEventArgs> HighlightSelectedItemsHandler;
		public event EventHandler<PreviewDetailsEventArgs> PreviewDetailsHandler;


		/// <summary>
		/// Reads and writes the picker directly, so setting it while _Ready is true runs
		/// StartDateTimePicker_ValueChanged and raises FrameDateChangeHandler.
		/// </summary>
		public DateTime StartDate
		{
			get { return StartDateTimePicker.Value; }
			set { StartDateTimePicker.Value = value; }
		}

		public DateTime EndDate
		{
			get { return EndDateTimePicker.Value; }
			set { EndDateTimePicker.Value = value; }
		}

		public DateTime LastRefreshDate
		{
			get { return _LastRefreshDate; }
			set { _LastRefreshDate = value; }
		}
        /// <summary>
        /// Write-only: it only updates the label text, "-" standing for no cursor. Any exception
        /// from the label update is swallowed.
        /// </summary>
        public DateTime? TimeCursor
		{
            set
			{
				try
				{
					if (value.HasValue)
					{ TimeCursorToolStripLabel.Text = String.Format("Time Cursor: {0:yyyy/MM/dd HH:mm:ss}", value.Value); }
					else
					{ TimeCursorToolStripLabel.Text = "Time Cursor: -"; }
				}
				catch (Exception) {}
			}
		}
		/// <summary>
		/// Shaped as an event handler so the host can subscribe it to an event carrying
		/// ScheduleControl.TimeCursorEventArgs; it just forwards to the TimeCursor setter.
		/// </summary>
		public void TimeCursorChanged(object Sender, ScheduleControl.TimeCursorEventArgs Args)
		{ TimeCursor = Args.TimeCursor; }

		public void LastRefreshDateChanged(object Sender, ScheduleControl.LastRefreshEventArgs Args)
		{ _LastRefreshDate = Args.LastRefreshDate; }


		/// <summary>
		/// InitializeComponent must run first so the controls and timer exist before anything
		/// touches them.
		/// </summary>
		public Menu()
		{
			this.InitializeComponent();
			this.LastRefreshDate = DateTime.Now;
			this._NextExpectedRefreshDate = null;
			this._Ready = false;
		}

		/// <summary>
		/// Runs once when the control loads. Everything inside the try is skipped from the first
		/// exception onward, but _Ready is still set after the catch.
		/// </summary>
		private void Menu_Load(
			Object sender,
			EventArgs e)
		{
			try
			{
				#region Toolstrip menu
				// Replaces the designer resource images with the shared application resources.
				this.ManageConnectionsToolStripButton.Image = Resources.Resources.ManageConnection;
				this.RefreshToolStripButton.Image = Resources.Resources.MenuRefresh;
				this.AutoRefreshToolStripButton.Image = Resources.Resources.MenuAutoRefresh;
				this.FeaturesToolStripDropDownButton.Image = Resources.Resources.MenuFeature;
				this.AgentToolStripMenuItem.Image = Resources.Resources.AgentJobEnabled;
				this.SsisPackageToolStripMenuItem.Image = Resources.Resources.SsisPackage;
				this.SsisTaskToolStripMenuItem.Image = Resources.Resources.SsisTask;

				this.AttunityToolStripMenuItem.Image = Resources.Resources.Attunity;
				this.AttunityTablesToolStripMenuItem.Image = Resources.Resources.AttunityTable;

				PowerBIToolStripMenuItem.Image = Resources.Resources.PowerBI_20;

				this.ErrorLogsToolStripMenuItem.Image = Resources.Resources.ErrorLog;
				this.DiskUsageToolStripMenuItem.Image = Resources.Resources.DiskSpace;
				this.MaintenancePlanToolStripMenuItem.Image = Resources.Resources.MaintenancePlan;

				this.IoToolStripMenuItem.Image = Resources.Resources.IO;
				this.SqlMemoryToolStripMenuItem.Image = Resources.Resources.SqlMemory;

				this.TesseractToolStripMenuItem.Image = Resources.Resources.TesseractHeader;

				this.NovitchokToolStripMenuItem.Image = Resources.Resources.Novitchok;

                this.TalendToolStripMenuItem.Image = Resources.Resources.Talend;

				this.PreviewDetailsToolStripButton.Image = Resources.Resources.Magnifier_24;
				#endregion

				// A stored None means the user last picked dates by hand; those dates are not
				// stored, so the default range below is used instead.
				DateChangeEventArgs.PredifinedDateInterval DateInterval = CustomRegistry.DateInterval;
				switch (DateInterval)
				{
					case DateChangeEventArgs.PredifinedDateInterval.None:
						// Same range as FromYesterday: yesterday at 00:00:00 to today at 23:59:59.
						// These picker writes raise ValueChanged, which returns early because
						// _Ready is still false.
						this.StartDateTimePicker.Value = System.DateTime.Now.Date.AddDays(-1);
						this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
						break;
					default:
						SetDatesFromPredefinedInterval(DateInterval);
						break;
				}


				// Timer state follows the restored setting; when on, the first tick comes one full
				// interval after load.
				this.AutoRefreshToolStripButton.Checked = CustomRegistry.AutoRefresh;
				if (this.AutoRefreshToolStripButton.Checked)
				{ this._NextExpectedRefreshDate = System.DateTime.Now.AddMilliseconds(this.RefreshTimer.Interval); }
				else
				{ this._NextExpectedRefreshDate = null; }
				this.RefreshTimer.Enabled = this.AutoRefreshToolStripButton.Checked;

				this.PreviewDetailsToolStripButton.Checked = CustomRegistry.PreviewDetails;
				this.AgentToolStripMenuItem.Checked = CustomRegistry.IncludeAgent;
				this.SsisPackageToolStripMenuItem.Checked = CustomRegistry.IncludeSsisPackage;
				this.ErrorLogsToolStripMenuItem.Checked = CustomRegistry.IncludeErrorLogs;
				this.DiskUsageToolStripMenuItem.Checked = CustomRegistry.IncludeDiskUsage;
				this.SsisTaskToolStripMenuItem.Checked = CustomRegistry.IncludeSsisTasks;
				this.SqlMemoryToolStripMenuItem.Checked = CustomRegistry.IncludeSqlMemory;
				this.MaintenancePlanToolStripMenuItem.Checked = CustomRegistry.IncludeMaintenancePlanLog;
				this.IoToolStripMenuItem.Checked = CustomRegistry.IncludeIo;
				// Chained assignment: the stored flag both ticks the main item and enables its
				// table-details child, which stays disabled when the parent is off.
				this.AttunityTablesToolStripMenuItem.Enabled = this.AttunityToolStripMenuItem.Checked = CustomRegistry.IncludeAttunity;
				this.AttunityTablesToolStripMenuItem.Checked = CustomRegistry.IncludeAttunityTableDetails;
				PowerBIToolStripMenuItem.Checked = CustomRegistry.IncludePowerBI;
				this.TesseractToolStripMenuItem.Checked = CustomRegistry.IncludeTesseract;
				this.NovitchokToolStripMenuItem.Checked = CustomRegistry.IncludeNovitchok;
                this.TalendToolStripMenuItem.Checked = CustomRegistry.IncludeTalend;

				// One item per plug-in, ticked from its own switch.
				foreach (var PlugIn in DataModel.PlugIn.PlugIns.PlugInsByName.Values)
				{
					// Declared inside the loop so each Click lambda captures its own name and item
					// rather than the last one.
					var PlugInName = PlugIn.Definition.Name;
					var Item = new ToolStripMenuItem(PlugInName, DataModel.Loaders.PlugInLoader.PlugInLoader.GetIcon(PlugIn)) { CheckOnClick = true, Checked = CustomRegistry.GetIncludePlugIn(PlugInName) };
					// Ignores clicks before load finishes, then persists the plug-in's flag under
					// its name and tints Refresh, like the built-in feature items.
					Item.Click += (s, a) =>
					{
						if (!this._Ready) { return; }
						CustomRegistry.SetIncludePlugIn(PlugInName, Item.Checked);
						this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
					};
					this.FeaturesToolStripDropDownButton.DropDownItems.Add(Item);
				}

				// Must be true before the two calls below, otherwise their _Ready guard would
				// return at once.
				this._Ready = true;

				// Called with a null EventArgs, which neither handler reads. They apply the
				// parent/child enabling rules from the restored ticks and write those ticks back;
				// both also leave the Refresh button tinted after load.
				this.SsisPackageToolStripMenuItem_Click(this, null);
				this.AttunityToolStripMenuItem_Click(this, null);
			}
			catch (Exception) { }
			// Reached even if the try failed part way, so the control never stays locked against
			// user input.
			this._Ready = true;
		}


		/// <summary>
		/// Start varies by interval; End is always today at 23:59:59, built as tomorrow's midnight
		/// minus one second. The picker writes raise ValueChanged, so when _Ready is true the
		/// caller must reapply its own interval, colour and event afterwards.
		/// </summary>
		private void SetDatesFromPredefinedInterval(
			DateChangeEventArgs.PredifinedDateInterval DateInterval)
		{
			switch (DateInterval)
			{
				case DateChangeEventArgs.PredifinedDateInterval.Today:
					this.StartDateTimePicker.Value = System.DateTime.Now.Date;
					this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
					break;
				case DateChangeEventArgs.PredifinedDateInterval.FromYesterday:
					this.StartDateTimePicker.Value = System.DateTime.Now.Date.AddDays(-1);
					this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
					break;
				case DateChangeEventArgs.PredifinedDateInterval.FromOneWeek:
					this.StartDateTimePicker.Value = System.DateTime.Now.Date.AddDays(-7);
					this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
					break;
				case DateChangeEventArgs.PredifinedDateInterval.FromLastWeekEnd:
					// DayOfWeek runs Sunday 0 to Saturday 6, so the offset is that number plus one
					// and always lands on the Saturday before the current Sunday-based week:
					// Wednesday (3) goes back 4 days, Sunday (0) back 1, Saturday (6) back 7 to
					// the previous Saturday.
					this.StartDateTimePicker.Value = System.DateTime.Now.Date.AddDays(-((Int32)(System.DateTime.Now.Date.DayOfWeek) % 7 + 1));
					this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
					break;
				case DateChangeEventArgs.PredifinedDateInterval.FromLastThursday:
					// Offset is day number plus three, landing on the Thursday of the previous
					// Sunday-based week: Monday (1) goes back 4 days, Wednesday (3) back 6,
					// Thursday (4) back 7, Saturday (6) back 9.
					this.StartDateTimePicker.Value = System.DateTime.Now.Date.AddDays(-((Int32)(System.DateTime.Now.Date.DayOfWeek) % 7 + 3));
					this.EndDateTimePicker.Value = System.DateTime.Now.Date.AddDays(1).AddSeconds(-1);
					break;
				// Reached from Menu_Load for a stored value with no case here, including any value
				// outside the enum; the exception ends the load try block early.
				default:
					throw new Exception(String.Format("Unknown Date Interval {0}", DateInterval));
			}
		}

		/// <summary>
		/// Clears the stale tint before asking the host to reload.
		/// </summary>
		private void RefreshToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				this.RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void ManageConnectionsToolStripButton_Click(object sender, EventArgs e)
		{
			try
			{ this.ManageConnectionHandler?.Invoke(sender, e); }
			catch (Exception) { }
		}

		/// <summary>
		/// Ticks only while auto refresh is on. The timer is stopped around the refresh so the next
		/// tick is one full interval after the host's refresh returns. If a RefreshHandler
		/// subscriber throws, Start is skipped and the timer stays stopped until auto refresh is
		/// switched off and on again.
		/// </summary>
		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (!this._Ready)
				{ return; }
				this.RefreshTimer.Stop();
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				RefreshHandler?.Invoke(sender, e);
				this.RefreshTimer.Start();

				if (this.AutoRefreshToolStripButton.Checked)
				{ this._NextExpectedRefreshDate = System.DateTime.Now.AddMilliseconds(this.RefreshTimer.Interval); }
				else
				{ this._NextExpectedRefreshDate = null; }
			}
			catch (Exception) { }
		}

		/// <summary>
		/// With CheckOnClick the button's Checked has already flipped when Click runs, so it holds
		/// the new state. That state is persisted, the next expected refresh time is set, and the
		/// timer is turned on or off.
		/// </summary>
		private void AutoRefreshToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.AutoRefresh = this.AutoRefreshToolStripButton.Checked;
				if (this.AutoRefreshToolStripButton.Checked)
				{ this._NextExpectedRefreshDate = System.DateTime.Now.AddMilliseconds(this.RefreshTimer.Interval); }
				else
				{ this._NextExpectedRefreshDate = null; }
				this.RefreshTimer.Enabled = this.AutoRefreshToolStripButton.Checked;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Persists the choice so Menu_Load restores it, then tells the host, passing this control
		/// as sender rather than the button.
		/// </summary>
		private void PreviewDetailsToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.PreviewDetails = this.PreviewDetailsToolStripButton.Checked;
				PreviewDetailsHandler?.Invoke(this, new PreviewDetailsEventArgs { DoPreview = this.PreviewDetailsToolStripButton.Checked });
			}
			catch (Exception) { }
		}

		private void AgentToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				// Each feature handler below follows the same pattern: Checked already holds the
				// new state, it is saved to CustomRegistry, and Refresh is tinted so the user
				// reloads; no data is fetched here.
				if (!this._Ready) { return; }
				CustomRegistry.IncludeAgent = this.AgentToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void SsisPackageToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeSsisPackage = this.SsisPackageToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
				// SSIS Tasks depends on SSIS Packages. Unchecking packages disables tasks and
				// clears their check and setting.
				this.SsisTaskToolStripMenuItem.Enabled = this.SsisPackageToolStripMenuItem.Checked;
				if (!this.SsisPackageToolStripMenuItem.Checked)
				{ this.SsisTaskToolStripMenuItem.Checked = CustomRegistry.IncludeSsisTasks = false; }
			}
			catch (Exception) { }
		}

		private void ErrorLogsToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeErrorLogs = this.ErrorLogsToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void DiskUsageToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeDiskUsage = this.DiskUsageToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void SqlMemoryToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeSqlMemory = this.SqlMemoryToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void IoToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeIo = this.IoToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void SsisTaskToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeSsisTasks = this.SsisTaskToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void MaintenancePlanToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeMaintenancePlanLog = this.MaintenancePlanToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void AttunityToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				// Turning the parent off disables the table-details item but keeps its tick and
				// stored setting, unlike the SSIS task item, which is also cleared.
				this.AttunityTablesToolStripMenuItem.Enabled = CustomRegistry.IncludeAttunity = this.AttunityToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void TesseractToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeTesseract = this.TesseractToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void PowerBIToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludePowerBI = PowerBIToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void NovitchokToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeNovitchok = this.NovitchokToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void TalendToolStripMenuItem_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeTalend = this.TalendToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		private void AttunityTablesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				CustomRegistry.IncludeAttunityTableDetails = this.AttunityTablesToolStripMenuItem.Checked;
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// A hand-edited date marks the stored interval as None and sends the current range to the
		/// host, but does not reload; the Refresh tint signals that a reload is needed.
		/// </summary>
		private void StartDateTimePicker_ValueChanged(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.None;
				this.FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.None
				});
			}
			catch (Exception) { }
		}

		private void EndDateTimePicker_ValueChanged(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.RefreshToolStripButton.BackColor = this._NeedToRefreshColor;
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.None;
				this.FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.None
				});
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Predefined-date handlers follow one order: set the dates, then clear the tint, store the
		/// interval, raise FrameDateChangeHandler and refresh. The picker writes fire ValueChanged,
		/// which tints Refresh, stores None and raises a None date change; the later steps
		/// overwrite those effects, so they must stay after SetDatesFromPredefinedInterval.
		/// </summary>
		private void YesterdayToTodayAndRefreshButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				SetDatesFromPredefinedInterval(DateChangeEventArgs.PredifinedDateInterval.FromYesterday);
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromYesterday;
				FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromYesterday
				});
				// The host gets a refresh immediately, so a predefined choice never leaves the
				// button tinted.
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void TodayAndRefreshButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				SetDatesFromPredefinedInterval(DateChangeEventArgs.PredifinedDateInterval.Today);
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.Today;
				FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.Today
				});
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void LastWeekAndRefreshButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				SetDatesFromPredefinedInterval(DateChangeEventArgs.PredifinedDateInterval.FromOneWeek);
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromOneWeek;
				FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromOneWeek
				});
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void LastWeekEndAndRefreshButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				SetDatesFromPredefinedInterval(DateChangeEventArgs.PredifinedDateInterval.FromLastWeekEnd);
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromLastWeekEnd;
				FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromLastWeekEnd
				});
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void LastThursdayAndRefreshButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				SetDatesFromPredefinedInterval(DateChangeEventArgs.PredifinedDateInterval.FromLastThursday);
				RefreshToolStripButton.BackColor = Color.FromKnownColor(KnownColor.Control);
				CustomRegistry.DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromLastThursday;
				FrameDateChangeHandler?.Invoke(sender, new DateChangeEventArgs
				{
					StartDate = this.StartDateTimePicker.Value,
					EndDate = this.EndDateTimePicker.Value,
					DateInterval = DateChangeEventArgs.PredifinedDateInterval.FromLastThursday
				});
				RefreshHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Zoom buttons carry no state of their own; they just forward the click to the host once
		/// loading is complete.
		/// </summary>
		private void ZoomFitToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.ZoomFitHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void ZoomPlusToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.ZoomPlusHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}

		private void ZoomMinusToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.ZoomMinusHandler?.Invoke(sender, e);
			}
			catch (Exception) { }
		}


		/// <summary>
		/// Unlike preview details, the highlight state is not persisted and starts unchecked on
		/// every load.
		/// </summary>
		private void HighlightSelectedItemsToolStripButton_Click(
			Object sender,
			EventArgs e)
		{
			try
			{
				if (!this._Ready) { return; }
				this.HighlightSelectedItemsHandler?.Invoke(sender, new HighlightSelectedItemsEventArgs
				{ DoHighlight = this.HighlightSelectedItemsToolStripButton.Checked });
			}
			catch (Exception) { }
		}


		/// <summary>
		/// Payload of FrameDateChangeHandler: the picker values at the moment of the change plus
		/// the interval that produced them.
		/// </summary>
		public class DateChangeEventArgs : EventArgs
		{
			public DateTime StartDate;
			public DateTime EndDate;
			public PredifinedDateInterval DateInterval;

			/// <summary>
			/// Also stored in CustomRegistry so Menu_Load can rebuild the range; only named
			/// intervals are recomputed from the current date.
			/// </summary>
			public enum PredifinedDateInterval
			{
				/// <summary>
				/// Marks a range set by hand on the pickers.
				/// </summary>
				None,
				Today,
				FromYesterday,
				FromOneWeek,
				FromLastWeekEnd,
				FromLastThursday
			}
		}

		/// <summary>
		/// DoHighlight is the button's Checked state after the click toggled it.
		/// </summary>
		public class HighlightSelectedItemsEventArgs : EventArgs
		{
			public Boolean DoHighlight;
		}

		public class PreviewDetailsEventArgs : EventArgs
		{
			public Boolean DoPreview;
		}
	}
}
