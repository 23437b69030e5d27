/*
 * Shows the job dependency graph read from the monitor database, either whole or reduced to the
 * edges touching one job. Load first builds the rule legend from the rules table, filling
 * _VisibleRules, and only then creates the viewer and draws. That order matters, because GetGraph
 * reads _VisibleRules. Every rule or frequency check box change calls RefreshGraph again, which
 * reruns the dependency query and rebuilds the graph from scratch. Edges are filtered by rule
 * visibility and by the frequency word found in the job names, and the selected job's node is
 * highlighted.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Msagl.GraphViewerGdi;

    public partial class DependencyGraphForm : Form
    {
        /// <summary>
        /// Job whose connection supplies the data; its name is used for the title, the row filter
        /// and the highlighted node.
        /// </summary>
        private DataModel.Specific.AgentJobRow _Row;
        private Boolean _FilterOnRow;
        /// <summary>
        /// Rule id to whether its legend check box is ticked; it is filled by CreateLegend and
        /// updated by LegendCheckBox_CheckedChanged.
        /// </summary>
        private IDictionary<Int32, Boolean> _VisibleRules;

        private GViewer _GraphViewer;

        public DependencyGraphForm(DataModel.Specific.AgentJobRow Row, Boolean FilterOnRow)
        {
            this.InitializeComponent();
            this.Icon = Resources.Resources.TheEye;

            this._Row = Row;
            this._FilterOnRow = FilterOnRow;

            // For example, a job "LOAD_DAILY" filtered on connection "Prod" gives "Dependency
            // Graph for LOAD_DAILY on Prod"; unfiltered gives "Dependency Graph on Prod".
            this.Text = $"Dependency Graph{(this._FilterOnRow ? $" for {this._Row.Name}" : String.Empty)} on {this._Row.DbConnection.Name}";
        }

        private void DependencyGraphForm_Load(Object sender, EventArgs e)
        {
            try
            {
                this.CreateLegend();

                this._GraphViewer = new GViewer();
                this._GraphViewer.CurrentLayoutMethod = LayoutMethod.MDS;
                this._GraphViewer.EdgeInsertButtonVisible = false;

                this.RefreshGraph();

                this.SuspendLayout();

                this._GraphViewer.Dock = DockStyle.Fill;
                this.Controls.Add(this._GraphViewer);
                // Child index 0 is docked last, so the Fill viewer takes only the space left under
                // the legend group box docked at the top.
                this.Controls.SetChildIndex(this._GraphViewer, 0);

                this.ResumeLayout();
            }
            catch (Exception Ex)
            {
                // Any failure in building the legend or the first graph is reported with the full
                // exception text, and the form stays open.
                MessageBox.Show(Ex.ToString(), "Error showing dependency graph", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CreateLegend()
        {
            this.RulePanel.SuspendLayout();

            try
            {
                // Recreated on each call; Add below throws if the rules query returns the same id
                // twice.
                this._VisibleRules = new Dictionary<Int32, Boolean>();

                using (IDbConnection MonitorConnection = this._Row.DbConnection.GetConnection())
                {
                    foreach (KeyValuePair<Int32, String> Pair in Connection.Helper.ExecuteDictionary<Int32, String>(MonitorConnection, "SELECT r.DependencyRuleId, r.DependencyRuleDescription FROM CommonSSIS.dependency.DependencyRules r"))
                    {
                        Int32 DependencyRuleId = Pair.Key;
                        String DependencyRuleDescription = Pair.Value;

                        // The check box and the edges of the same rule both take their color from
                        // this call with the rule id.
                        Color ColorByRule = DataModel.Specific.LegendSeriesSolidColor.GetNextColor(DependencyRuleId);

                        CheckBox LegendCheckBox = new CheckBox()
                        {
                            Text = DependencyRuleDescription,
                            ForeColor = ColorByRule,
                            Checked = true,
                            AutoSize = true,
                            Dock = DockStyle.Left,
                            Tag = DependencyRuleId
                        };
                        // Each rule box stores its id in Tag so the shared handler can tell which
                        // rule changed.
                        LegendCheckBox.CheckedChanged += this.LegendCheckBox_CheckedChanged;
                        this.RulePanel.Controls.Add(LegendCheckBox);

                        this._VisibleRules.Add(DependencyRuleId, true);
                    }
                }
            }
            finally
            {
                this.RulePanel.ResumeLayout();
            }
        }

        private void LegendCheckBox_CheckedChanged(Object sender, EventArgs e)
        {
            try
            {
                // Tag holds the boxed rule id set in CreateLegend.
                this._VisibleRules[(Int32)(sender as CheckBox).Tag] = (sender as CheckBox).Checked;
                this.RefreshGraph();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString(), "Error showing dependency graph", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RefreshGraph()
        {
            var Graph = this.GetGraph();
            // When filtering removes every edge, the viewer is cleared instead of showing an empty
            // layout.
            if (Graph == null || Graph.EdgeCount == 0)
            {
                this._GraphViewer.Graph = null;
            }
            else
            {
                this._GraphViewer.Graph = Graph;
                // Routing is set on the graph after it is assigned, so each refresh applies it
                // again to the new graph.
                this._GraphViewer.Graph.LayoutAlgorithmSettings.EdgeRoutingSettings.EdgeRoutingMode = Microsoft.Msagl.Core.Routing.EdgeRoutingMode.Rectilinear;
            }
        }

        private Microsoft.Msagl.Drawing.Graph GetGraph()
        {
            var Graph = new Microsoft.Msagl.Drawing.Graph("Dependencies");

            using (var MonitorConnection = this._Row.DbConnection.GetConnection())
            using (var Command = MonitorConnection.CreateCommand())
            {
                // The value is in seconds, which allows one hour for the query.
                Command.CommandTimeout = 3600;
                Command.CommandText = @"
SELECT
	jd.TargetJobName,
	jd.DependentJobName,
	jd.TimeoutInMinute,
	ISNULL(r.DependencyRuleDescription, '???'),
    jd.DependencyRuleId
FROM CommonSSIS.dependency.JobDependencies jd WITH (NOLOCK)
LEFT JOIN CommonSSIS.dependency.DependencyRules r WITH (NOLOCK) ON r.DependencyRuleId = jd.DependencyRuleId
";

                using (var ExternalSystemReader = Command.ExecuteReader())
                while (ExternalSystemReader.Read())
                {
                    var TargetJob = ExternalSystemReader[0].ToString();
                    var DependentJob = ExternalSystemReader[1].ToString();

                    var Timeout = ExternalSystemReader.IsDBNull(2) ? (Int32?)null : Convert.ToInt32(ExternalSystemReader[2]);
                    var Description = ExternalSystemReader[3].ToString();

                    // A dependency without a rule, or with a rule missing from the rules table,
                    // has no check box and is always drawn.
                    var DependencyRuleId = ExternalSystemReader.IsDBNull(4) ? -1 : Convert.ToInt32(ExternalSystemReader[4]);

                    // For example, a 30 minute timeout gives a label "Rule text" on one line and
                    // "Timeout 30 min" under it.
                    if (Timeout.HasValue)
                        Description = $"{Description}\nTimeout {Timeout.Value} min";

                    // Names are compared in upper case, so the row filter ignores case.
                    if (!this._FilterOnRow || TargetJob.ToUpper() == this._Row.Name.ToUpper() || DependentJob.ToUpper() == this._Row.Name.ToUpper())
                    {
                        // Rule ids with no legend entry count as visible; a known rule is drawn
                        // only while its box is ticked.
                        if (!this._VisibleRules.TryGetValue(DependencyRuleId, out Boolean RuleVisible) || RuleVisible)
                        {
                            Boolean IsVisible;
                            // When filtering on one job only the dependent end's frequency is
                            // checked, so an HOURLY target still appears when HOURLY is unticked
                            // if the dependent job is shown; unfiltered, both ends must pass.
                            if (this._FilterOnRow)
                                IsVisible = this.NodeVisibleForFrequency(DependentJob);
                            else
                                IsVisible = this.NodeVisibleForFrequency(DependentJob) && this.NodeVisibleForFrequency(TargetJob);

                            if (IsVisible)
                            {
                                // AddEdge creates the nodes by name, so a job appears only if at
                                // least one of its edges passes the filters.
                                var Edge = Graph.AddEdge(TargetJob, DependentJob);
                                Edge.LabelText = Description;
                                var ColorByRule = DataModel.Specific.LegendSeriesSolidColor.GetNextColor(DependencyRuleId);
                                Edge.Attr.Color = new Microsoft.Msagl.Drawing.Color(ColorByRule.A, ColorByRule.R, ColorByRule.G, ColorByRule.B);
                                Edge.Attr.LineWidth = 2;
                                Edge.Attr.ArrowheadLength = 16;
                            }
                        }
                    }
                }
            }

            // The job is highlighted only if it ended up in some edge; otherwise FindNode returns
            // null and nothing is colored.
            var CurrentJobNode = Graph.FindNode(this._Row.Name);
            if (CurrentJobNode != null)
                CurrentJobNode.Attr.FillColor = Microsoft.Msagl.Drawing.Color.MistyRose;

            return Graph;
        }

        private Boolean NodeVisibleForFrequency(String NodeName)
        {
            if (NodeName == null)
                return this.OtherCheckBox.Checked;

            // The checks are case sensitive and their order decides ties: "X_DAILY_HOURLY" is
            // treated as HOURLY. Names with none of the words fall to OTHER.
            if (NodeName.Contains("HOURLY"))
                return this.HourlyCheckBox.Checked;
            else if (NodeName.Contains("DAILY"))
                return this.DailyCheckBox.Checked;
            else if (NodeName.Contains("WEEKLY"))
                return this.WeeklyCheckBox.Checked;
            else if (NodeName.Contains("MONTHLY"))
                return this.MonthlyCheckBox.Checked;
            else
                return this.OtherCheckBox.Checked;
        }

        private void FrequencyCheckBox_CheckedChanged(Object sender, EventArgs e)
        {
            try
            {
                this.RefreshGraph();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString(), "Error showing dependency graph", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
