using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview
{
    /// <summary>
    /// Grid-based shape: each light's string, node and cell come from the CustomLayout grid, not
    /// from string and light counts.
    /// </summary>
    public class ShapeCustom : ShapeWithOffset, IShapeCustom
    {
        public ShapeCustom(PropClass prop) : base(prop)
        {
            CustomGrid = new CustomLayout(this, "Customize Light Placement");
        }

        public CustomLayout CustomGrid { get; }

        public override string[] StartLocations => StartLocationsNA;

        public override SKSize DefaultSize => CustomGrid.DefaultSize;

        protected override ShapeParameter[] ParmInfo => parmInfo;
        private readonly ShapeParameter[] parmInfo = Array.Empty<ShapeParameter>();

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void InitShape(PropNodeCollection nodes)
        {
            if (CustomGrid.GridArray is null) return; // Just in case there's a bug elsewhere

            // Width and height start at 1 so an empty grid still yields a 1x1 buffer and the
            // screen-coordinate divisions never divide by zero.
            int bufWidth = 1; // minimum size, otherwise divide by 0 and if(0) x=1
            int bufHeight = 1; // minimum size, otherwise divide by 0 and if(0) y=1

            // One node may fill several cells, so each distinct node keeps a list of every cell it
            // occupies; the struct compares by all three numbers.
            Dictionary<ShapeCustomNode, List<SKPointI>> nodeToLocDict = new();

            for (int y = 0; y < CustomGrid.GridArray.Length; y++)
            {
                var row = CustomGrid.GridArray[y];
                if (row is null) continue;

                if (row.Length > bufWidth) bufWidth = row.Length;

                for (int x = 0; x < row.Length; x++)
                {
                    var cust = row[x];
                    // Only positive values are real nodes; zero and negative cells are skipped but
                    // still count toward the row width.
                    if (cust.StringAndNodeNum <= 0) continue; // 0 => unused, -1 => jump

                    // Want the nodes sorted by numeric order, so use a dictionary and separate step to track the screen coordinates.
                    // Cannot sort nodes by numeric order because some settings can jump backwards (e.g. house number on side of house has the first string in the middle then goes around)
                    if (!nodeToLocDict.TryGetValue(cust, out var coordsList))
                    {
                        coordsList = [];
                        nodeToLocDict.Add(cust, coordsList);
                    }
                    coordsList.Add(new(x, y));
                }
            }

            // Height is the total row count, including null rows, so blank rows keep their
            // vertical space.
            if (CustomGrid.GridArray.Length > bufHeight) bufHeight = CustomGrid.GridArray.Length;

            var channelsPerNode = Prop.ChannelsPerNode;
            // Nodes are added in ascending combined number, whatever their grid position, so
            // channel order follows the numbering rather than the layout.
            foreach (var customNode in nodeToLocDict.Keys.OrderBy(n => n.StringAndNodeNum)) // Assumes String And Node number is 1-based
            {
                var coords = nodeToLocDict[customNode];
                // The buffer point uses only the node's first cell; extra cells add screen
                // coordinates only. Y is flipped so grid row 0 becomes the top of the buffer.
                var propNode = new PropNodeClass(customNode.StringNum, channelsPerNode, coords[0].X, bufHeight - coords[0].Y - 1);
                propNode.SetNodeChannels(customNode.NodeNum, Prop.ChannelInfo);
                nodes.AddNode(propNode, -1);
                foreach (var coord in coords)
                {
                    var y = bufHeight - coord.Y - 1; // Screen Y's value range is the INVERSE of Buffer's Y
                    // Cell centres map into -0.5..0.5; with a width of 4, column 0 gives
                    // (0.5/4)-0.5 = -0.375.
                    propNode.AppendScreenCoord((coord.X + 0.5f) / bufWidth - 0.5f, (y + 0.5f) / bufHeight - 0.5f, 1);
                }
            }

            SetBufferSize(bufWidth, bufHeight);
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            DrawCustomGrid(g, width, height, CustomGrid);
        }


        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void UpdateNodesPerString()
        {
            NodesPerStringList.Clear();
            NodesPerStringList.AddRange(CustomGrid.NodesPerString);
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
            CustomGrid.ReadXmlAttributes(reader);
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            CustomGrid.WriteXmlAttributes(writer);
        }
    }

    /// <summary>
    /// Value type so it can serve as a dictionary key: equal numbers in different cells group as
    /// the same node.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
    internal readonly struct ShapeCustomNode
    {
        public ShapeCustomNode(int stringAndNodeNum, int stringNum, int nodeNum)
        {
            StringAndNodeNum = stringAndNodeNum;
            StringNum = stringNum;
            NodeNum = nodeNum;
        }

        public int StringAndNodeNum { get; }
        public int StringNum { get; }
        public int NodeNum { get; }

        public override string ToString()
        {
            return StringAndNodeNum.ToString();
        }
    }
}
