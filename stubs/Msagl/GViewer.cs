// Stand-in for the MSAGL GDI viewer (Microsoft.Msagl.GraphViewerGdi), which no registry serves: a
// plain control that draws each node as a labelled box filled with its FillColor and each edge as a
// line in its colour, with its label at its middle. The positions come from the layout of the
// served core package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.MDS;
using Microsoft.Msagl.Miscellaneous;
using DrawingGraph = Microsoft.Msagl.Drawing.Graph;

namespace Microsoft.Msagl.GraphViewerGdi
{
    public enum LayoutMethod
    {
        SugiyamaScheme,
        MDS
    }

    public class GViewer : Control
    {
        private DrawingGraph _Graph;
        private GeometryGraph _Layout;
        private Dictionary<Drawing.Node, Node> _LaidNodes;
        private Dictionary<Drawing.Edge, Edge> _LaidEdges;

        public LayoutMethod CurrentLayoutMethod { get; set; }
        /// <summary>
        /// Only stored and never read: this control has no toolbar, whereas the MSAGL viewer shows
        /// or hides its edge-insertion button by it.
        /// </summary>
        public bool EdgeInsertButtonVisible { get; set; }

        public GViewer()
        {
            DoubleBuffered = true;
            BackColor = System.Drawing.Color.White;
        }

        public DrawingGraph Graph
        {
            get { return _Graph; }
            set { _Graph = value; _Layout = null; Invalidate(); }
        }

        private void CalculateLayout(Graphics G)
        {
            _Layout = new GeometryGraph();
            _LaidNodes = new Dictionary<Drawing.Node, Node>();
            _LaidEdges = new Dictionary<Drawing.Edge, Edge>();
            foreach (var DrawingNode in _Graph.Nodes)
            {
                SizeF Size = G.MeasureString(DrawingNode.Id, Font);
                var Node = new Node(CurveFactory.CreateRectangle(Size.Width + 10, Size.Height + 6, new Core.Geometry.Point()), DrawingNode);
                _Layout.Nodes.Add(Node);
                _LaidNodes.Add(DrawingNode, Node);
            }
            foreach (var DrawingEdge in _Graph.Edges)
            {
                var Edge = new Edge(_LaidNodes[DrawingEdge.SourceNode], _LaidNodes[DrawingEdge.TargetNode]);
                _Layout.Edges.Add(Edge);
                _LaidEdges.Add(DrawingEdge, Edge);
            }
            var Settings = _Graph.LayoutAlgorithmSettings;
            if (CurrentLayoutMethod == LayoutMethod.MDS)
                Settings = new MdsLayoutSettings { EdgeRoutingSettings = _Graph.LayoutAlgorithmSettings.EdgeRoutingSettings };
            LayoutHelpers.CalculateLayout(_Layout, Settings, null);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_Graph == null)
                return;
            if (_Layout == null)
                CalculateLayout(e.Graphics);

            var Box = _Layout.BoundingBox;
            // The drawing is fitted into the control with a 10-pixel margin and never enlarged
            // past scale 1; there is no zoom or pan, unlike the MSAGL viewer.
            float Scale = (float)Math.Min(1.0, Math.Min((Width - 20) / Math.Max(Box.Width, 1), (Height - 20) / Math.Max(Box.Height, 1)));
            Func<Core.Geometry.Point, PointF> ToScreen = P => new PointF(10 + (float)(P.X - Box.Left) * Scale, 10 + (float)(Box.Top - P.Y) * Scale);

            foreach (var Pair in _LaidEdges)
            {
                var Attr = Pair.Key.Attr;
                var Curve = Pair.Value.Curve;
                var Points = Enumerable.Range(0, 21).Select(i => ToScreen(Curve[Curve.ParStart + (Curve.ParEnd - Curve.ParStart) * i / 20])).ToArray();
                using (var Pen = new Pen(System.Drawing.Color.FromArgb(Attr.Color.A, Attr.Color.R, Attr.Color.G, Attr.Color.B), (float)Attr.LineWidth))
                {
                    // Every edge gets a fixed 3 by 3 arrow cap, so the edge's ArrowheadLength is
                    // ignored here, unlike MSAGL.
                    Pen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(3, 3);
                    e.Graphics.DrawLines(Pen, Points);
                }
                if (Pair.Key.LabelText != null)
                    e.Graphics.DrawString(Pair.Key.LabelText, Font, Brushes.DimGray, Points[10]);
            }
            foreach (var Pair in _LaidNodes)
            {
                var Fill = Pair.Key.Attr.FillColor;
                var TopLeft = ToScreen(new Core.Geometry.Point(Pair.Value.BoundingBox.Left, Pair.Value.BoundingBox.Top));
                var Rectangle = new RectangleF(TopLeft.X, TopLeft.Y, (float)Pair.Value.BoundingBox.Width * Scale, (float)Pair.Value.BoundingBox.Height * Scale);
                using (var Brush = new SolidBrush(System.Drawing.Color.FromArgb(Fill.A, Fill.R, Fill.G, Fill.B)))
                    e.Graphics.FillRectangle(Brush, Rectangle);
                e.Graphics.DrawRectangle(Pens.Black, Rectangle.X, Rectangle.Y, Rectangle.Width, Rectangle.Height);
                e.Graphics.DrawString(Pair.Key.Id, Font, Brushes.Black, Rectangle.X + 5 * Scale, Rectangle.Y + 3 * Scale);
            }
        }
    }
}
