using System;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor;
using Menu = ValraRen.Obvobex.ScheduleMonitor.Menu;

namespace ValraRen.ObvobexJobViewer
{
    /// <summary>
    /// The main window: the monitor's menu and timeline on one connection, and the deploy entry.
    /// </summary>
    public class ObvobexForm : Form, IObvobexForm
    {
        private DatabaseConnection _DbConnection;
        private Menu _Menu;
        private MonitorControl _MonitorControl;
        private readonly MenuStrip _MenuStrip;

        /// <summary>
        /// True between ResizeBegin and ResizeEnd, so that a drag resizes the monitor once.
        /// </summary>
        private bool _IsLongRunningResize = false;

        public ObvobexForm(DatabaseConnection DbConnection)
        {
            _DbConnection = DbConnection;
            this.Icon = Obvobex.ScheduleMonitor.Resources.Resources.TheEye;
            this.Size = new System.Drawing.Size(1280, 800);

            _MenuStrip = new MenuStrip { Dock = DockStyle.Top };
            _MenuStrip.Items.Add(new ToolStripMenuItem("Deploy Obvobex...", Properties.Resources.deploy_db_16, (s, e) =>
            {
                using (var Deploy = new ObvobexDeployForm(_DbConnection))
                    Deploy.ShowDialog(this);
            }));
            this.Controls.Add(_MenuStrip);
            this.MainMenuStrip = _MenuStrip;
            CreateMenu();

            this.Load += (s, e) => CreateMonitor();
            this.Shown += (s, e) => _MonitorControl?.Shown(this, true);
            this.Activated += (s, e) => _MonitorControl?.FormActivated(this);
            this.Deactivate += (s, e) => _MonitorControl?.FormDeactivated(this);
            this.ResizeBegin += (s, e) => _IsLongRunningResize = true;
            this.ResizeEnd += (s, e) => { _IsLongRunningResize = false; _MonitorControl?.Resized(this); };
            this.ClientSizeChanged += (s, e) => { if (!_IsLongRunningResize) _MonitorControl?.Resized(this); };
        }

        private void CreateMenu()
        {
            this.Text = string.Format("Obvobex on {0}", _DbConnection.Name);
            _Menu = new Menu { Dock = DockStyle.Top };
            _Menu.ManageConnectionHandler += Menu_ManageConnectionHandler;
            this.Controls.Add(_Menu);
            // The menu goes below the menu strip: docking runs from the last control to the first.
            this.Controls.SetChildIndex(_Menu, 0);
        }

        /// <summary>
        /// Created once the menu has loaded its dates, which the monitor reads on its own load.
        /// </summary>
        private void CreateMonitor()
        {
            _MonitorControl = new MonitorControl(_DbConnection, _Menu) { Dock = DockStyle.Fill };
            this.Controls.Add(_MonitorControl);
            this.Controls.SetChildIndex(_MonitorControl, 0);
        }

        /// <summary>
        /// A new connection gets a new menu and monitor: the old monitor stays subscribed to its
        /// menu for good.
        /// </summary>
        private void Menu_ManageConnectionHandler(object Sender, EventArgs e)
        {
            using (var Selector = new ConnectionSelectorForm(true))
            {
                if (Selector.ShowDialog(this) != DialogResult.OK || Selector.DatabaseConnection == null)
                    return;
                _DbConnection = Selector.DatabaseConnection;
            }
            _MonitorControl.Hidden(this);
            _MonitorControl.Dispose();
            _Menu.Dispose();
            CreateMenu();
            CreateMonitor();
            _MonitorControl.Shown(this, true);
        }

        protected override bool ProcessCmdKey(ref Message Msg, Keys KeyData)
        {
            return (_MonitorControl != null && _MonitorControl.ProcessCmdKey(this, ref Msg, KeyData)) || base.ProcessCmdKey(ref Msg, KeyData);
        }

        public void SmoothActivate()
        {
            _MonitorControl?.SmoothActivate(this);
            this.Activate();
        }
    }
}
