// Stand-in for the MSAGL drawing graph model (Microsoft.Msagl.Drawing), which no registry serves.
// Only the members Obvobex calls; the layout settings are those of the served core package.
using System.Collections.Generic;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;

namespace Microsoft.Msagl.Drawing
{
    public struct Color
    {
        public byte A, R, G, B;

        public Color(byte A, byte R, byte G, byte B)
        {
            this.A = A; this.R = R; this.G = G; this.B = B;
        }

        public static Color MistyRose { get { return new Color(255, 255, 228, 225); } }
    }

    public class NodeAttr
    {
        public Color FillColor = new Color(255, 255, 255, 255);
    }

    public class EdgeAttr
    {
        public Color Color = new Color(255, 0, 0, 0);
        public double LineWidth = 1;
        public double ArrowheadLength = 10;
    }

    public class Node
    {
        public string Id { get; private set; }
        public NodeAttr Attr { get; private set; }

        public Node(string Id)
        {
            this.Id = Id;
            Attr = new NodeAttr();
        }
    }

    public class Edge
    {
        public Node SourceNode { get; private set; }
        public Node TargetNode { get; private set; }
        public EdgeAttr Attr { get; private set; }
        public string LabelText { get; set; }

        public Edge(Node Source, Node Target)
        {
            SourceNode = Source;
            TargetNode = Target;
            Attr = new EdgeAttr();
        }
    }

    public class Graph
    {
        private readonly Dictionary<string, Node> _Nodes = new Dictionary<string, Node>();
        private readonly List<Edge> _Edges = new List<Edge>();

        public string Label { get; private set; }
        public LayoutAlgorithmSettings LayoutAlgorithmSettings { get; set; }

        public Graph(string Label)
        {
            this.Label = Label;
            LayoutAlgorithmSettings = new SugiyamaLayoutSettings();
        }

        public IEnumerable<Node> Nodes { get { return _Nodes.Values; } }
        public IEnumerable<Edge> Edges { get { return _Edges; } }
        public int EdgeCount { get { return _Edges.Count; } }

        /// <summary>
        /// Creates the nodes it names when they are absent.
        /// </summary>
        public Edge AddEdge(string Source, string Target)
        {
            // Unlike MSAGL's Graph, nothing here records the edge in its nodes' in- and out-edge
            // lists; a Node holds no edges at all.
            var Edge = new Edge(GetOrAddNode(Source), GetOrAddNode(Target));
            _Edges.Add(Edge);
            return Edge;
        }

        public Node FindNode(string Id)
        {
            Node Found;
            return _Nodes.TryGetValue(Id, out Found) ? Found : null;
        }

        private Node GetOrAddNode(string Id)
        {
            Node Found = FindNode(Id);
            if (Found == null)
            {
                Found = new Node(Id);
                _Nodes.Add(Id, Found);
            }
            return Found;
        }
    }
}
