using ValraRen.Obvobex.ScheduleMonitor.DataModel;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using System;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// Task Monitoring main feature
    /// </summary>
    public partial class MonitorControl : UserControl, IObvobexFeature
    {
        /// <summary>
        /// The database connection
        /// </summary>
        private DatabaseConnection _DbConnection = null;

        /// <summary>
        /// The schedule diagram control (fancy MSAGL diagram)
        /// </summary>
        private ScheduleControl _ScheduleControl = null;

        /// <summary>
        /// The monitor menu
        /// </summary>
        private Menu _MonitorMenu = null;

        /// <summary>
        /// Get the database connection
        /// </summary>
        public DatabaseConnection DbConnection
        {
            get
            {
                return _DbConnection;
            }
        }

        /// <summary>
        /// Monitoring Feature Main Control constructor
        /// </summary>
        public MonitorControl(DatabaseConnection DbConnection, Menu MonitorMenu = null)
        {
            InitializeComponent();

            _DbConnection = DbConnection;
            // With no menu supplied, this control creates its own menu docked at the top and holds
            // it in its own Controls. A menu passed in is only referenced here and stays wherever
            // its owner placed it.
            if (MonitorMenu == null)
            {
                MonitorMenu = new Menu { Dock = DockStyle.Top };
                this.Controls.Add(MonitorMenu);
            }
            _MonitorMenu = MonitorMenu;
        }

        /// <summary>
        /// Actual constructor of the main Panel
        /// </summary>
        private void MonitorControl_Load(object sender, EventArgs e)
        {
            //
            // Resize this panel to fit the main container
            if (this.Parent != null)
            {
                // Matches the parent's client area at load time only. Later parent resizes reach
                // the schedule control through Resized.
                this.Size = this.Parent.ClientSize;
            }

            /**
             * Create and initialize the ScheduleControl
             */

            ILoader Loader = new BigLoader(null, false);
            // The schedule control is created on Load, not in the constructor. Until Load runs,
            // _ScheduleControl is null, which is why every forwarding method below checks for
            // null.
            _ScheduleControl = new ScheduleControl(_DbConnection, Loader, _MonitorMenu.StartDate, _MonitorMenu.EndDate, ScheduleType.Normal, _MonitorMenu, true);
            _ScheduleControl.Dock = DockStyle.Fill;
            this.Controls.Add(_ScheduleControl);
            // Index 0 puts the Fill control at the front of the z-order. WinForms docks from the
            // highest index down, so a menu docked at the top claims its strip first and the
            // diagram fills what remains.
            this.Controls.SetChildIndex(_ScheduleControl, 0);

            // 
            // Events
            //

            _MonitorMenu.RefreshHandler += _ScheduleControl.MonitorMenu_RefreshHandler;
            // Menu commands go one way, from the menu to the schedule control. These subscriptions
            // can only be made after the control exists.
            _MonitorMenu.FrameDateChangeHandler += _ScheduleControl.MonitorMenu_FrameDateChangeHandler;
            _MonitorMenu.ZoomFitHandler += _ScheduleControl.MonitorMenu_ZoomFitHandler;
            _MonitorMenu.ZoomPlusHandler += _ScheduleControl.MonitorMenu_ZoomPlusHandler;
            _MonitorMenu.ZoomMinusHandler += _ScheduleControl.MonitorMenu_ZoomMinusHandler;
            _MonitorMenu.HighlightSelectedItemsHandler += _ScheduleControl.MonitorMenu_HighlightSelectedItemsHandler;
            _MonitorMenu.PreviewDetailsHandler += _ScheduleControl.MonitorMenu_PreviewDetailsHandler;

            // The reverse direction: the schedule control reports its time cursor and last refresh
            // date back to the menu.
            _ScheduleControl.TimeCursorChanged += _MonitorMenu.TimeCursorChanged;
            _ScheduleControl.LastRefreshDateChanged += _MonitorMenu.LastRefreshDateChanged;

        }

        /// <summary>
        /// Defined in IObvobexFeature interface
        /// </summary>
        public void SmoothActivate(Form ParentForm)
        {
            // Calls made before Load has created the schedule control are silently ignored.
            if (_ScheduleControl != null)
            {
                _ScheduleControl.SmoothActivate(ParentForm);
            }
        }
        /// <summary>
        /// Defined in IObvobexFeature interface
        /// </summary>
        public void FormActivated(Form ParentForm)
        {
            if (_ScheduleControl != null)
            {
                _ScheduleControl.FormActivated(ParentForm);
            }
        }
        /// <summary>
        /// Defined in IObvobexFeature interface
        /// </summary>
        public void FormDeactivated(Form ParentForm)
        {
            if (_ScheduleControl != null)
            {
                _ScheduleControl.FormDeactivated(ParentForm);
            }
        }

        /// <summary>
        /// Called when the ParentForm has been resized
        /// </summary>
        /// <param name="ParentForm"></param>
        public void Resized(Form ParentForm)
        {
            if (_ScheduleControl != null)
            {
                _ScheduleControl.Resized(ParentForm);
            }
        }

        /// <summary>
        /// When the feature is active and displayed on the main Obvobex Space
        /// </summary>
        /// <param name="ParentForm"></param>
        public void Shown(Form ParentForm, bool HideOtherFeatures)
        {
            if (_ScheduleControl != null)
            {
                _ScheduleControl.Shown(ParentForm, HideOtherFeatures);
            }
        }

        /// <summary>
        /// When the feature goes away because another feature is selected
        /// </summary>
        /// <param name="ParentForm"></param>
        public void Hidden(Form ParentForm)
        {
            if (_ScheduleControl != null)
            {
                _ScheduleControl.Hidden(ParentForm);
            }
        }

        /// <summary>
        /// Forward command keys to the schedule control
        /// </summary>
        public bool ProcessCmdKey(Form ParentForm, ref Message Msg, Keys KeyData)
        {
            if (_ScheduleControl != null)
            {
                // Before Load, the key is reported as not handled, so normal key processing
                // continues.
                return _ScheduleControl.ProcessCmdKey(ParentForm, ref Msg, KeyData);
            }
            return false;
        }
    }
}
