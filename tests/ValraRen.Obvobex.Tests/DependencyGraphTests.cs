/*
 * Opens DependencyGraphForm for an agent job named ETL HOURLY Sync Stock against StandInServer
 * catalogs, then inspects the MSAGL graph it builds through its private _GraphViewer field. The
 * checks cover edge counts per ticked rule, edge colours taken from LegendSeriesSolidColor, the
 * redraw after a rule check box is unticked, and the narrower graph for one job.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Msagl.GraphViewerGdi;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class DependencyGraphTests
    {
        /// <summary>
        /// ForThisJob selects the one-job graph and Database picks the catalog the form reads. Show
        /// and DoEvents let the form build its graph before the caller reads it.
        /// </summary>
        private static DependencyGraphForm Open(bool ForThisJob, string Database = "master")
        {
            var Connection = StandInServer.Connection();
            Connection.InitialCatalog = Database;
            var Row = new AgentJobRow { DbConnection = Connection, Name = "ETL HOURLY Sync Stock" };
            var Form = new DependencyGraphForm(Row, ForThisJob);
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        private static Microsoft.Msagl.Drawing.Graph Graph(DependencyGraphForm Form)
        {
            return TestSupport.Field<GViewer>(Form, "_GraphViewer").Graph;
        }

        [Fact]
        public void EdgesFollowTheTickedRules()
        {
            using (var Form = Open(false))
            {
                Assert.Equal(4, Graph(Form).EdgeCount);
                // The whole-server graph has four edges and leaves out a job named DBA Old
                // Cleanup.
                Assert.Null(Graph(Form).FindNode("DBA Old Cleanup"));
                var RuleOne = LegendSeriesSolidColor.GetNextColor(1);
                // Two of the four edges carry rule 1's colour, compared on R, G and B only.
                Assert.Equal(2, Graph(Form).Edges.Count(e => e.Attr.Color.R == RuleOne.R && e.Attr.Color.G == RuleOne.G && e.Attr.Color.B == RuleOne.B));

                var Rules = TestSupport.Field<Panel>(Form, "RulePanel").Controls.OfType<CheckBox>().ToList();
                Assert.Equal(2, Rules.Count);
                // The two check boxes are tagged with rule numbers. Unticking rule 2 leaves only
                // rule 1's two edges, all in its colour.
                Rules.Single(c => (int)c.Tag == 2).Checked = false;
                Assert.Equal(2, Graph(Form).EdgeCount);
                Assert.All(Graph(Form).Edges, e => Assert.Equal(RuleOne.G, e.Attr.Color.G));
            }
        }

        [Fact]
        public void GraphOfOneJobKeepsItsEdgesAndFillsIt()
        {
            using (var Form = Open(true))
            {
                // The one-job graph keeps only the three edges that touch the job.
                Assert.Equal(3, Graph(Form).EdgeCount);
                Assert.All(Graph(Form).Edges, e => Assert.Contains("ETL HOURLY Sync Stock", new[] { e.SourceNode.Id, e.TargetNode.Id }));
                // The job's own node is filled MistyRose, and only the G channel is compared.
                Assert.Equal(Microsoft.Msagl.Drawing.Color.MistyRose.G, Graph(Form).FindNode("ETL HOURLY Sync Stock").Attr.FillColor.G);
            }
        }

        [Fact]
        public void DependenciesOfNoKnownRuleAreDrawnToo()
        {
            using (var Form = Open(false, "UnknownRule"))
            {
                // The UnknownRule catalog holds dependencies whose rule has no check box, and
                // their two edges are still drawn.
                Assert.Equal(2, Graph(Form).EdgeCount);
            }
        }
    }
}
