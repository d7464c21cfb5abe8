/*
 * Parses a yEd GraphML file from streaming assets into groups, free nodes and arrows, then adds
 * derived edges: each group contains its children, and overlapping children in a group cover one
 * another. ReadXMLGraph must run first. It fills nodeDict by id as nodes are read, and arrows look
 * up their endpoints there, so an edge listed before its node gets a null endpoint. ReadEdges then
 * attaches every edge to both of its endpoint nodes through AddEdge. With freeNodesCheck set, free
 * nodes left without edges are dropped. Each node carries a T data object that points back to the
 * node.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using System;

using System.Xml;
using System.IO;
using System.Globalization;

/// <summary>
/// Plain float pair for yEd coordinates. It converts implicitly to a Unity Vector2 and adds
/// component by component.
/// </summary>
public struct YedPoint
{
    public float x;
    public float y;

    public YedPoint(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Returns a new (0,0) on each call; arrows with no path element use it.
    /// </summary>
    public static YedPoint zero { get { return new YedPoint(0f, 0f); } }

    public static implicit operator Vector2(YedPoint p)
    {
        return new Vector2(p.x, p.y);
    }

    public static YedPoint operator +(YedPoint p1, YedPoint p2)
    {
        return new YedPoint(p1.x + p2.x, p1.y + p2.y);
    }
}

/// <summary>
/// Rectangle stored as its minimum corner plus size, matching yEd's Geometry x, y, width and
/// height. It converts both ways with Unity's Rect.
/// </summary>
public struct YedRect
{
    public float xMin;
    public float yMin;
    public float width;
    public float height;

    public float xMax { get { return xMin + width; } }
    public float yMax { get { return yMin + height; } }

    /// <summary>
    /// Midpoint from the corner plus half the size; for example (2, 4, 6, 8) gives (5, 8).
    /// </summary>
    public YedPoint center { get { return new YedPoint(xMin + (width / 2), yMin + (height / 2)); } }

    public YedRect(float xMin, float yMin, float width, float height)
    {
        this.xMin = xMin;
        this.yMin = yMin;
        this.height = height;
        this.width = width;
    }

    /// <summary>
    /// The comparisons are strict, so rectangles that only share an edge do not overlap.
    /// (0,0,10,10) and (10,0,5,5) fail because other.xMin 10 is not below xMax 10.
    /// </summary>
    public bool Overlaps(YedRect other)
    {
        return other.xMax > this.xMin && other.xMin < this.xMax && other.yMax > this.yMin && other.yMin < this.yMax;
    }

    public static implicit operator Rect(YedRect r)
    {
        return new Rect(r.xMin, r.yMin, r.width, r.height);
    }

    public static implicit operator YedRect(Rect r)
    {
        return new YedRect(r.xMin, r.yMin, r.width, r.height);
    }
}

/// <summary>
/// T is the per-node data type. It must derive from YedGraphNodeBaseData&lt;T&gt; and have a
/// parameterless constructor so that each node can create its own instance.
/// </summary>
public class YedGraph<T> where T : YedGraphNodeBaseData<T>, new()
{
    public string graphMLFilepath = null;

    protected XmlNamespaceManager xmlNsmgr;

    public YedGraphGroup<T>[] groups;
    public YedGraphNode<T>[] freenodes;
    public YedGraphArrow<T>[] arrows;
    public YedGraphEdge<T>[] edges;

    /// <summary>
    /// Holds every node and group read so far, keyed by GraphML id. Add throws on a repeated id,
    /// and both arrows and ReadEdges resolve their endpoints through this dictionary.
    /// </summary>
    public Dictionary<string, YedGraphNode<T>> nodeDict = new Dictionary<string, YedGraphNode<T>>();

    /// <summary>
    /// When true, ReadXMLGraph finishes by removing free nodes that ended up with no edges.
    /// </summary>
    protected bool freeNodesCheck;

    public YedGraph() : this(false) { }

    public YedGraph(bool freeNodesCheck)
    {
        this.freeNodesCheck = freeNodesCheck;
    }

    /// <summary>
    /// Stores the path and parses the file; the arrays and nodeDict are filled only after this
    /// call.
    /// </summary>
    public void ReadXMLGraph(string path)
    {
        this.graphMLFilepath = path;
        ReadXMLGraph();
    }

    protected virtual void ReadXMLGraph()
    {
        XmlDocument doc = new XmlDocument();
        // A null resolver stops the parser from fetching external resources, such as DTDs, that
        // the file refers to.
        doc.XmlResolver = null;
        doc.LoadXml(Utils.GetXMLFromStreamingAssets(this.graphMLFilepath));

        // GraphML elements sit in the g namespace and yEd's visual data in y; every XPath query
        // below uses these prefixes.
        xmlNsmgr = new XmlNamespaceManager(doc.NameTable);
        xmlNsmgr.AddNamespace("g", "http://graphml.graphdrawing.org/xmlns");
        xmlNsmgr.AddNamespace("y", "http://www.yworks.com/xml/graphml");

        XmlNode graph = doc.SelectSingleNode("//g:graphml/g:graph", xmlNsmgr);

        if (graph == null)
        {
            // A missing graph element is reported as a FileNotFoundException that carries the
            // path.
            throw new FileNotFoundException(this.graphMLFilepath + " didn't contain a //graphml/graph element!");
        }

        List<YedGraphGroup<T>> groups = new List<YedGraphGroup<T>>();
        List<YedGraphNode<T>> freenodes = new List<YedGraphNode<T>>();
        List<YedGraphArrow<T>> arrows = new List<YedGraphArrow<T>>();

        // Only direct children of the top graph are walked here. Nodes nested inside a group are
        // read by ReadXMLGroup and never enter freenodes.
        foreach (XmlNode graphElement in graph.ChildNodes)
        {
            if (graphElement.Name == "node")
            {
                XmlAttribute isGroup = graphElement.Attributes["yfiles.foldertype"];

                // yEd marks groups with yfiles.foldertype="group"; any other node, including one
                // without the attribute, becomes a free node.
                if (isGroup != null && isGroup.Value == "group")
                {
                    groups.Add(this.ReadXMLGroup(graphElement));
                }
                else
                {                    
                    freenodes.Add(this.ReadXMLNode(graphElement));
                }
            }
            else if (graphElement.Name == "edge")
            {
                // Arrows are resolved as they are met, so their endpoints must already be in
                // nodeDict. That means the node elements must appear earlier in the file.
                arrows.Add(this.ReadXMLArrow(graphElement));
            }
        }

        this.groups = groups.ToArray();
        this.freenodes = freenodes.ToArray();
        this.arrows = arrows.ToArray();

        // Must run after the arrays are set, because it reads arrows and groups.
        ReadEdges();

        // Runs after ReadEdges, because it judges a node free by its edges still being null.
        if(freeNodesCheck) LookUpFreeNodes();
    }

    protected void LookUpFreeNodes()
    {
        // A null edges array means AddEdge never ran for that node, so no edge touches it.
        if (this.freenodes.Where(fn => fn.edges == null).Any())
        {
            List<YedGraphNode<T>> cleanFreeNodes = this.freenodes.ToList();
            List<YedGraphNode<T>> actualFreeNodes = this.freenodes.Where(fn => fn.edges == null).ToList();

            foreach (YedGraphNode<T> node in actualFreeNodes)
            {
                cleanFreeNodes.Remove(node);
                // Removed nodes are also dropped from nodeDict so id lookups no longer find them.
                // Groups and their children are never removed here.
                nodeDict.Remove(node.id);
            }

            this.freenodes = cleanFreeNodes.ToArray();
        }
    }

    protected YedGraphGroup<T> ReadXMLGroup(XmlNode xNode)
    {
        string id = xNode.Attributes["id"].Value;

        // The first y:GroupNode anywhere below the element supplies the label and geometry.
        XmlNode yNode = xNode.SelectSingleNode(".//y:GroupNode", xmlNsmgr);

        string label = ReadXMLLabel(yNode);

        YedRect geometry = ReadXMLGeometry(yNode);

        List<YedGraphNode<T>> children = new List<YedGraphNode<T>>();
        // Only nodes one graph level down become children; each is registered in nodeDict like any
        // other node.
        foreach (XmlNode childNode in xNode.SelectNodes("g:graph/g:node", xmlNsmgr))
        {
            children.Add(this.ReadXMLNode(childNode));
        }

        YedGraphGroup<T> result = new YedGraphGroup<T>(id, label, geometry, children.ToArray());
        // The group is registered under its own id, so arrows can target it like any node.
        nodeDict.Add(id, result);

        return result;
    }

    /// <summary>
    /// Reads x, y, width and height from the first y:Geometry child using invariant culture, so
    /// decimals parse the same under every device locale. All four attributes must be present.
    /// </summary>
    protected YedRect ReadXMLGeometry(XmlNode yNode)
    {
        XmlNode yGeometryNode = yNode.SelectSingleNode("y:Geometry", xmlNsmgr);
        return new YedRect(
            float.Parse(yGeometryNode.Attributes["x"].Value, CultureInfo.InvariantCulture),
            float.Parse(yGeometryNode.Attributes["y"].Value, CultureInfo.InvariantCulture),
            float.Parse(yGeometryNode.Attributes["width"].Value, CultureInfo.InvariantCulture),
            float.Parse(yGeometryNode.Attributes["height"].Value, CultureInfo.InvariantCulture)
        );
    }

    protected string ReadXMLLabel(XmlNode yNode)
    {
        // The label is the text of the first y:NodeLabel directly under the yEd shape element.
        return yNode.SelectSingleNode("y:NodeLabel", xmlNsmgr).InnerText;
    }

    protected YedGraphNode<T> ReadXMLNode(XmlNode xNode)
    {
        string id = xNode.Attributes["id"].Value;

        // The first y:ShapeNode below the element supplies the label and geometry.
        XmlNode yNode = xNode.SelectSingleNode(".//y:ShapeNode", xmlNsmgr);

        string label = ReadXMLLabel(yNode);

        YedRect geometry = ReadXMLGeometry(yNode);

        YedGraphNode<T> result = new YedGraphNode<T>(id, label, geometry);
        nodeDict.Add(id, result);
        return result;
    }

    /// <summary>
    /// Builds the full edge list: the file's arrows first, then the derived Contains and Covers
    /// edges. Finally it registers each edge on both of its endpoints.
    /// </summary>
    protected virtual void ReadEdges()
    {
        List<YedGraphEdge<T>> edges = new List<YedGraphEdge<T>>();
        foreach (YedGraphArrow<T> arrow in this.arrows)
        {
            edges.Add(arrow);
        }

        foreach (YedGraphGroup<T> group in this.groups)
        {
            for (int i = 0; i < group.children.Length; i++)
            {
                YedGraphNode<T> child = group.children[i];

                // Every child gets one Contains edge from its group.
                edges.Add(new YedGraphEdge<T>(group, child, YedGraphEdge<T>.Type.Contains));

                // Each child is compared only with the children before it, so every unordered pair
                // is tested once. The Covers edge points from the later child to the earlier one;
                // for children A, B, C the tests are B-A, C-B, C-A.
                for (int j = i - 1; j >= 0; j--)
                {
                    YedGraphNode<T> otherChild = group.children[j];

                    if (child.geometry.Overlaps(otherChild.geometry))
                    {
                        edges.Add(new YedGraphEdge<T>(child, otherChild, YedGraphEdge<T>.Type.Covers));
                    }
                }
            }
        }
        this.edges = edges.ToArray();

        // Endpoints are looked up again by id in nodeDict. Null endpoints, from arrows whose ids
        // were not found, are skipped.
        foreach (YedGraphEdge<T> edge in this.edges)
        {
            if (edge.source != null)
            {
                nodeDict[edge.source.id].AddEdge(edge);
            }

            if (edge.target != null)
            {
                nodeDict[edge.target.id].AddEdge(edge);
            }
        }
    }

    /// <summary>
    /// Builds an arrow from a GraphML edge: its ids, its optional first label, the path's start and
    /// end points, and any bend points in order.
    /// </summary>
    protected YedGraphArrow<T> ReadXMLArrow(XmlNode xArrow)
    {
        string id = xArrow.Attributes["id"].Value;
        string source = xArrow.Attributes["source"].Value;
        string target = xArrow.Attributes["target"].Value;

        XmlNode yLabel = xArrow.SelectSingleNode(".//y:EdgeLabel", xmlNsmgr);
        // An edge without an EdgeLabel gets an empty label.
        string label = yLabel == null ? string.Empty : yLabel.InnerText;

        YedPoint sourcePoint, targetPoint;
        List<YedPoint> points = new List<YedPoint>();
        XmlNode arrow = xArrow.SelectSingleNode(".//y:Path", xmlNsmgr);

        if(arrow != null)
        {
            // Coordinates are parsed with invariant culture, as in ReadXMLGeometry.
            sourcePoint = new YedPoint(float.Parse(arrow.Attributes["sx"].Value, CultureInfo.InvariantCulture)
                                       , float.Parse(arrow.Attributes["sy"].Value, CultureInfo.InvariantCulture));
            targetPoint = new YedPoint(float.Parse(arrow.Attributes["tx"].Value, CultureInfo.InvariantCulture)
                                       , float.Parse(arrow.Attributes["ty"].Value, CultureInfo.InvariantCulture));

            foreach (XmlNode point in arrow.SelectNodes("y:Point", xmlNsmgr))
            {
                points.Add(new YedPoint(float.Parse(point.Attributes["x"].Value, CultureInfo.InvariantCulture)
                                        , float.Parse(point.Attributes["y"].Value, CultureInfo.InvariantCulture)));
            }
        }
        else
        {
            // Without a y:Path, both end points fall back to (0,0) and the bend point list stays
            // empty.
            sourcePoint = YedPoint.zero;
            targetPoint = YedPoint.zero;
        }

        YedGraphNode<T> sourceNode = null;
        YedGraphNode<T> targetNode = null;

        // TryGetValue leaves the node null, instead of throwing, when the id isn't registered yet;
        // the raw ids are still kept on the arrow.
        nodeDict.TryGetValue(source, out sourceNode);
        nodeDict.TryGetValue(target, out targetNode);

        return new YedGraphArrow<T>( sourceNode, targetNode, id, label, source, target, sourcePoint, targetPoint, points.ToArray() );
    }
}

/// <summary>
/// Graph vertex holding an id, a label, geometry, its incident edges and a T data object.
/// </summary>
public class YedGraphNode<T> where T : YedGraphNodeBaseData<T>, new()
{
    protected bool isGroup;
    /// <summary>
    /// The field initializer runs before the constructor body, so data already exists when
    /// AddParent links it back to this node.
    /// </summary>
    public T data = new T();

    /// <summary>
    /// Stays null until the first AddEdge; LookUpFreeNodes treats null as having no edges.
    /// </summary>
    public YedGraphEdge<T>[] edges { get; protected set; }

    public string id { get; protected set; }
    public string label { get; protected set; }
    public YedRect geometry { get; set; }

    /// <summary>
    /// Only YedGraphGroup sets isGroup, so this tells groups apart without a type check.
    /// </summary>
    public bool IsGroup { get { return isGroup; } }

    public YedGraphNode(string id, string label, YedRect geometry)
    {
        data.AddParent(this);

        this.id = id;
        this.label = label;
        this.geometry = geometry;
    }
        
    /// <summary>
    /// Rebuilds the array with the new edge appended, so each call copies every existing edge.
    /// Duplicates are not filtered.
    /// </summary>
    public void AddEdge(YedGraphEdge<T> edge)
    {
        List<YedGraphEdge<T>> tmp;

        if(edges == null)
        {
            tmp = new List<YedGraphEdge<T>>();
        }
        else
        {
            tmp = new List<YedGraphEdge<T>>(this.edges);
        }

        tmp.Add(edge);

        this.edges = tmp.ToArray();
    }

    [Obsolete("InitializeEdges is deprecated, please use AddEdge instead.")]
    public void InitializeEdges(YedGraphEdge<T>[] edges)
    {
        List<YedGraphEdge<T>> actualEdges = new List<YedGraphEdge<T>>();
        foreach (YedGraphEdge<T> edge in edges)
        {
            // Keeps only edges that have this node as source or target, replacing whatever edges
            // were stored before.
            if (edge.source == this || edge.target == this)
            {
                actualEdges.Add(edge);
            }
        }
        this.edges = actualEdges.ToArray();
    }

    public override string ToString()
    {
        // Reports min and max on each axis; for example, geometry (2,4,6,8) prints x(2,8),y(4,12).
        return "YedGraphNode<MissionGraphNodeData> id(" + this.id + ") label(" + this.label + ") geometry(x(" + this.geometry.xMin + "," + this.geometry.xMax + "),y(" + this.geometry.yMin + "," + this.geometry.yMax + ")";
    }
}

/// <summary>
/// Group node whose children are plain nodes nested one level inside it in the file.
/// </summary>
public class YedGraphGroup<T> : YedGraphNode<T> where T : YedGraphNodeBaseData<T>, new()
{
    public YedGraphNode<T>[] children;

    public YedGraphGroup(string id, string label, YedRect geometry, YedGraphNode<T>[] children = null) : base(id, label, geometry)
    {
        this.children = children;
        isGroup = true;
    }

    public string ToString()
    {
        // Appends the child count, 0 when children is null, and then each child's description on
        // its own line.
        string result = base.ToString() + " childCount(" + (this.children == null ? 0 : this.children.Length) + ")";

        if (this.children != null)
        {
            foreach (YedGraphNode<T> child in this.children)
            {
                result += "\n " + child.ToString();
            }
        }
        return result;
    }
}

public class YedGraphEdge<T> where T : YedGraphNodeBaseData<T>, new()
{
    /// <summary>
    /// Arrow edges come from the file; Contains and Covers edges are derived by ReadEdges.
    /// </summary>
    public enum Type
    {
        Arrow,
        Contains,
        Covers
    }

    public YedGraphNode<T> source;
    public YedGraphNode<T> target;
    public YedGraphEdge<T>.Type type;

    public YedGraphEdge() { }

    public YedGraphEdge(YedGraphNode<T> source, YedGraphNode<T> target, YedGraphEdge<T>.Type type)
    {
        this.source = source;
        this.target = target;
        this.type = type;
    }

    public override string ToString()
    {
        // Yields source label, relation and target label, such as "G->(contains)->N". An
        // Arrow-type edge leaves the parentheses empty.
        string result = source.label + "->";

        result += "(";

        if (type == YedGraphEdge<T>.Type.Contains)
        {
            result += "contains";
        }
        if (type == YedGraphEdge<T>.Type.Covers)
        {
            result += "covers";
        }
        result += ")->";

        result += target.label;
        return result;
    }
}

/// <summary>
/// Edge read from the file. It keeps the GraphML id, the label, the raw endpoint ids and the drawn
/// path, and its type is set to Arrow.
/// </summary>
public class YedGraphArrow<T> : YedGraphEdge<T> where T : YedGraphNodeBaseData<T>, new()
{
    private string id;
    private string label;

    private string sourceId;
    private string targetId;

    public YedPoint sourcePoint;
    public YedPoint targetPoint;

    public YedPoint[] points;

    public YedGraphArrow(YedGraphNode<T> source, YedGraphNode<T> target, string id, string label, string sourceId, string targetId, YedPoint sourcePoint, YedPoint targetPoint, YedPoint[] points)
    {
        this.id = id;
        this.label = label;
        this.source = source;
        this.target = target;
        this.sourceId = sourceId;
        this.targetId = targetId;
        this.sourcePoint = sourcePoint;
        this.targetPoint = targetPoint;
        this.points = points;

        this.type = Type.Arrow;
    }

    public override string ToString()
    {
        string result = "ID(" + this.id + ") LABEL(" + this.label + ") SOURCE(" + this.sourceId + ") TARGET(" + this.targetId + ") SOURCEPOS(" + this.sourcePoint.x + "," + this.sourcePoint.y + ") TARGETPOS(" + this.targetPoint.x + "," + this.targetPoint.y + ") POINTS(";
        foreach (YedPoint point in this.points)
        {
            result += "(" + point.x + "," + point.y + ")";
        }
        result += ")";
        return result;
    }
}

/// <summary>
/// Base for per-node payloads. The self-referencing constraint lets owner be typed as a node of the
/// concrete data class.
/// </summary>
[Serializable]
public abstract class YedGraphNodeBaseData<T> where T : YedGraphNodeBaseData<T>, new()
{
    public YedGraphNode<T> owner;

    protected YedGraphNodeBaseData() { }

    /// <summary>
    /// Called from the node constructor to set the back-reference from the data to its node.
    /// </summary>
    public void AddParent(YedGraphNode<T> owner)
    {
        this.owner = owner;
    }
}
