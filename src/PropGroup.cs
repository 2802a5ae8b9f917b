using static ZenriVel.DotNetShared.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System.Reflection.Emit;
using System.Collections.Concurrent;
using ZenriVel.DotNetShared;

namespace ZenriVel.Preview
{
    [Obfuscation(Exclude = true)] // We need to be able to create this type by name
    public class PropGroup : PropOrGroupBase
    {
        private int bufferWi;
        private int bufferHt;
        private bool isVisible;

        // Boundary of the group in preview coordinates
        private float boundaryBottom;
        private float boundaryLeft;
        private float boundaryRight;
        private float boundaryTop;

        // This list tracks the props/groups that make up this group and their orientation
        private readonly List<PropGroupMember> memberList = new List<PropGroupMember>();

        // This mapping is used to restore membership using strings read from XML
        private readonly List<InitMemberInfo> initMemberList = new List<InitMemberInfo>();

        private readonly ILogger logger = LogFactory.CreateLogger<PropGroup>();

        // Nodes are all the unit/circuit/string/node numbers in the group
        [XmlIgnore]
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public ImmutableArray<GroupNodeClass> NodeList { get; private set; } = ImmutableArray<GroupNodeClass>.Empty;

        public PropGroup(string? newid = null) : base(newid)
        {
            EffectBulbSize = 1.0f; // This will work for preview groups, where pixels are the same size as nodes
            this.PreviewResFactor = 1; // Default to minimum allowable preview resolution
            this.MemberList = this.memberList.AsReadOnly();
        }

        // Creates a deep copy of sourceGroup; members of the group are the same objects in both groups
        public static PropGroup CopyFrom(PropGroup sourceGroup)
        {
            PropGroup gcopy = new PropGroup();

            foreach (PropGroupMember member in sourceGroup.MemberList)
            {
                // New member entries, but the same prop and group objects, so edits to members
                // affect both groups.
                gcopy.memberList.Add(new PropGroupMember(member.PropOrGroup, member.Orientation, member.Top, member.Left));
            }

            foreach (MotionRowDefault motionRow in sourceGroup.MotionRowDefaults)
            {
                gcopy.MotionRowDefaults.Add(motionRow.Clone(false));
            }

            gcopy.Name                 = sourceGroup.Name;
            gcopy.Tag                  = sourceGroup.Tag;
            gcopy.Arrangement          = sourceGroup.Arrangement;
            // Boundaries and nodes are not rebuilt here; the copy needs an update before its
            // buffer is used.
            gcopy.PreviewResFactor     = sourceGroup.PreviewResFactor;

            return gcopy;
        }

        [XmlIgnore]
        public ReadOnlyCollection<PropGroupMember> MemberList { get; }

        [XmlIgnore]
        public bool HasCycle { get; internal set; }


        // Default arrangement is None (i.e. not a channel object)
        public PropGroupArrangement Arrangement { get; set; }

        public int PreviewResFactor { get; set; }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public int PreviewResMultiplier => PreviewResFactor * 25;

        public override int BufferHt => bufferHt;
        public override int BufferWi => bufferWi;
        public override bool CanHaveMotionRows => Arrangement != PropGroupArrangement.None;
        public override bool CreateDefaultMotionRow => CanHaveMotionRows;

        public override float BoundaryBottom => boundaryBottom;
        public override float BoundaryLeft => boundaryLeft;
        public override float BoundaryRight => boundaryRight;
        public override float BoundaryTop => boundaryTop;

        public override bool IsVisible => isVisible;
        public SKSizeI BufferSize => new SKSizeI(BufferWi, BufferHt);

        public override IEnumerable<IPropOrGroupNode> NodeListGeneric => NodeList;

        public bool HasGroupNone => this.memberList.Any(static m => m.PropOrGroup.IsGroupNone);
        public override bool IsGroupNone => this.Arrangement == PropGroupArrangement.None;

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override string TypeNameSize => "Group: " + this.NameAndSize;

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override int NodeCount => this.NodeList.Length;
        public override SKSize DefaultSize
        {
            get
            {
                // Groups are scaled based on aspect ratio; needed for backwards compatibility to XML files for editors
                var width = this.BoundaryWidth;
                var height = this.BoundaryHeight;

                // The longer side becomes 1. Example: width 4, height 2 gives (1, 0.5). Zero or
                // equal sides give 1x1.
                if (height > 0 && height > width)
                    return new SKSize(width / height, 1f);
                if (width > 0 && width > height)
                    return new SKSize(1f, height / width);

                return new SKSize(1, 1);
            }
        }
        public override int IntensityEntrySize =>
            this.NodeList.Sum(node => node.PropNode.ChannelCount);

        public override bool IsSubProp => false;


        public override int TotalChannels => this.PropList.Sum(prop => prop.TotalChannels);
        public override string DebugInfo => this.TypeNameSize + " / " + this.Arrangement.ToString() + " / " + this.MemberList.Count.ToString();

        public override void RotateBy(double centerX, double centerY, double deltaRadians)
        {
            foreach (PropClass prop in this.PropList)
            {
                prop.RotateBy(centerX, centerY, deltaRadians);
            }
            this.UpdateBoundaries();
        }

        /// <summary>
        /// Add a child prop or group to this group. The group uses a default orientation for the member.
        /// </summary>
        /// <param name="newPropOrGroup">Prop or Group to add</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void AddMember(PropOrGroupBase newPropOrGroup)
        {
            PropGroupMember newMember = new PropGroupMember(newPropOrGroup, GroupMemberOrientation.normal, 0, 0);
            this.memberList.Add(newMember);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void AddMembers(IEnumerable<PropOrGroupBase> newPropOrGroups)
        {
            foreach (PropOrGroupBase propOrGroup in newPropOrGroups)
                this.AddMember(propOrGroup);
        }


        /// <summary>
        /// Determine if the group contains another group. This operation is recursive through all members that are also groups.
        /// </summary>
        /// <param name="group">Group to look for</param>
        /// <returns>True if the group is contained in this group, otherwise false</returns>
        public bool Contains(PropGroup group)
        {
            bool found = false;
            for (int i = 0; i < this.memberList.Count && found == false; ++i)
            {
                if (this.memberList[i].PropOrGroup is PropGroup memberGroup)
                {
                    // Recursion has no visited set, so it only ends if the hierarchy has no cycle.
                    found = (memberGroup == group || memberGroup.Contains(group));
                }
            }
            return found;
        }

        public bool ContainsMember(PropOrGroupBase propOrGroup) => this.memberList.Any(m => m.PropOrGroup == propOrGroup);

        /// <summary>
        /// Determines if the group could possible contain another group without causing a cycle in the group hierarchy.
        /// Intended to be used for determining what items can be added to the specified group.
        /// </summary>
        /// <param name="group">Group to test containment against</param>
        /// <returns>True if the group can contain the specified group in some configuration, otherwise false</returns>
        public bool CanContain(PropGroup group) =>
            group != this && this.memberList.All(m => m.PropOrGroup != group) &&
            !group.Contains(this);

        /// <summary>
        /// Determine the data offset of a prop within this group for overall channel data ordering
        /// </summary>
        /// <param name="prop">Prop to look for</param>
        /// <returns>The number of channels before the specified prop</returns>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public int ChannelOffset(PropClass prop)
        {
            int offset = 0;

            for (int i = 0; i < this.PropList.Count && this.PropList[i] != prop; ++i)
            {
                // If prop is not in PropList, this returns the total of all channels.
                offset += this.PropList[i].TotalChannels;
            }

            return offset;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public bool DeleteMember(PropOrGroupBase propOrGroup)
        {
            return this.memberList.RemoveAll(m => m.PropOrGroup == propOrGroup) > 0;
        }

        public List<PropGroup> GetAllSubGroups()
        {
            return GetAllSubGroups(this);
        }

        // Assigns members using the info collected as a result of ReadXmlCollections
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void InitMemberList(PreviewClass preview)
        {
            this.LastInitTime = DateTime.UtcNow;
            foreach (InitMemberInfo info in this.initMemberList)
            {
                // Props are searched before groups. An id found in neither is dropped without
                // notice, and the pending list is always cleared.
                PropOrGroupBase? propOrGroup = preview.Props.FindById(info.PropOrGroupId) ??
                    (PropOrGroupBase?)preview.Groups.FindById(info.PropOrGroupId);
                if (propOrGroup != null)
                {
                    this.memberList.Add(new PropGroupMember(propOrGroup, info.Orientation, info.Top, info.Left));
                }
            }
            this.initMemberList.Clear();
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void InitMemberList(Dictionary<string, PropOrGroupBase> mapping)
        {
            this.LastInitTime = DateTime.UtcNow;
            foreach (InitMemberInfo info in this.initMemberList)
            {
                // Unmapped ids are dropped, and members are appended to whatever is already in
                // memberList.
                if (mapping.TryGetValue(info.PropOrGroupId, out PropOrGroupBase? propOrGroup))
                {
                    this.memberList.Add(new PropGroupMember(propOrGroup, info.Orientation, info.Top, info.Left));
                }
            }
            this.initMemberList.Clear();
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void MoveBy(float dx, float dy)
        {
            foreach (PropClass prop in this.PropList)
            {
                prop.MoveBy(dx, dy);
            }
            this.UpdateBoundaries();
        }

        /// <summary>
        /// Updates the group when membership or member props have changed. This is not needed when setting Props, Height, Width, or XY because the setter does an update.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void UpdateGroup(bool fireEvent = true)
        {
            this.logger.LogDebug("UpdateGroup() {name}: {arrangement}", Name, this.Arrangement);
            this.UpdateBoundaries();
            if (fireEvent)
                this.OnElementUpdate(EventArgs.Empty);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void ResetMembership(IEnumerable<PropGroupMember> newMembers)
        {
            this.memberList.Clear();
            this.memberList.AddRange(newMembers);
            this.LastInitTime = DateTime.UtcNow;
            this.UpdateBoundaries();
            this.OnElementUpdate(EventArgs.Empty);
        }

        // Sorts members by center X, ascending
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void ArrangeHorizontal()
        {
            this.Arrangement = PropGroupArrangement.Horizontal;
            // Ordering decides the left-to-right placement order in CreateGroupNodes. Boundaries
            // are not updated here.
            this.memberList.Sort((m0, m1) => m0.PropOrGroup.CenterX.CompareTo(m1.PropOrGroup.CenterX));
        }

        // Sorts members by center Y, ascending
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void ArrangeVertical()
        {
            this.Arrangement = PropGroupArrangement.Vertical;
            this.memberList.Sort((m0, m1) => m0.PropOrGroup.CenterY.CompareTo(m1.PropOrGroup.CenterY));
        }


        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override string ChannelLayoutHtml(bool showEmptyCells)
        {
            string emptyCell = showEmptyCells ? "<td>&nbsp;</td>" : "<td></td>";
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<html><head><style type='text/css'>body, td, p { font: 8pt arial; }</style></head>");
            sb.AppendLine("<body><table border=0>");
            sb.AppendLine("<tr><td>Group:</td><td>" + this.Name + "</td></tr>");
            sb.AppendLine("<tr><td>Arrangement:</td><td>" + this.Arrangement.ToString() + "</td></tr>");
            sb.AppendFormat("<tr><td>Number of props:</td><td>{0}</td></tr>",  this.PropList.Count);
            if (this.Arrangement != PropGroupArrangement.None)
            {
                sb.AppendFormat("<tr><td>Total nodes:</td><td>{0}</td></tr>", this.NodeList.Length);
                sb.AppendFormat("<tr><td>Dimensions:</td><td>{0} (w) x {1} (h)</td></tr>", this.BufferWi, this.BufferHt);
                sb.AppendLine("</table><p>Node numbers starting with 1 followed by string number:</p><table border=1>");

                if (this.BufferWi > 0 && this.BufferHt > 0)
                {
                    GroupNodeClass?[,] bufferMap = GetBufferMap(this.NodeList);

                    for (int h = 0; h < this.BufferHt; h++)
                    {
                        // Rows print top first, while the map stores row 0 at the bottom, so
                        // printed row h reads map row BufferHt-1-h.
                        int rowNum = this.BufferHt - 1 - h;
                        sb.AppendLine("<tr>");
                        sb.AppendFormat("<td>Row {0}</td>", h);
                        for (int w = 0; w < this.BufferWi; w++)
                        {
                            // If two nodes share a cell, GetBufferMap keeps the later one.
                            GroupNodeClass? cellNode = bufferMap[w, rowNum];
                            if (cellNode == null)
                            {
                                sb.AppendLine(emptyCell);
                            }
                            else
                            {
                                PropNodeClass propNode = cellNode.PropNode;
                                int sNum = propNode.StringNum + 1;
                                // The prop index picks a background color and cycles through
                                // LayoutColors. A node whose prop is not in PropList is shown red.
                                int propIndex = PropList.IndexOf(cellNode.Prop);
                                if (propIndex >= 0)
                                {
                                    int bgNum = propIndex % LayoutColors.Length;
                                    string bgColor = LayoutColors[bgNum];
                                    string unitCircuit = String.Empty;
                                    if (propNode.ChannelCount > 0)
                                    {
                                        if (cellNode.Prop.DeviceType == LORDeviceType.LOR)
                                        {
                                            // USB cable
                                            unitCircuit = "<br>u" + propNode.Channels[0].UnitNumber.ToString("X2") + "c" + propNode.Channels[0].Circuit.ToString();
                                        }
                                        else
                                        {
                                            unitCircuit = "<br>u" + propNode.Channels[0].NetworkNumber.ToString() + "c" + propNode.Channels[0].Circuit.ToString();
                                        }

                                    }
                                    sb.AppendFormat("<td bgcolor='" + bgColor + "'>n{0}s{1}{2}</td>", propNode.PixelNumber, sNum, unitCircuit);
                                }
                                else
                                {
                                    sb.AppendLine("<td bgcolor='red'>&nbsp;</td>");
                                }
                            }
                        }
                        sb.AppendLine("</tr>");
                    }
                }
                else
                {
                    sb.AppendLine("<tr><td>Error - invalid width or height</td></tr>");
                }
            }
            sb.AppendLine("</table></body></html>");

            return sb.ToString();
        }

        // Reads in a list of contained prop IDs
        public override string? ReadXmlCollections(XmlReader reader)
        {
            // Stops at the first end tag. Read() is called after every element, including unknown
            // ones and after a subtree read, so each loop moves forward.
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "member":
                    case "prop":
                        string? id = reader.GetAttribute("id");
                        if (!string.IsNullOrEmpty(id))
                        {
                            string? strOrientation = reader.GetAttribute("orientation");
                            GroupMemberOrientation orientation;
                            if (string.IsNullOrEmpty(strOrientation) || !Enum.TryParse<GroupMemberOrientation>(strOrientation, out orientation))
                            {
                                orientation = GroupMemberOrientation.normal;
                            }

                            // A missing attribute reads as 0, since Convert.ToInt32 of null is 0;
                            // text that is not a number throws.
                            int top = Convert.ToInt32(reader.GetAttribute("top"));
                            int left = Convert.ToInt32(reader.GetAttribute("left"));

                            // Map the info now, we'll resolve the objects after all the props and groups have been loaded
                            InitMemberInfo info = new InitMemberInfo(id, orientation, top, left);
                            this.initMemberList.Add(info);
                        }
                        break;
                    // The subtree reader is disposed before Read(), which leaves the main reader
                    // on the end of that element.
                    case MotionRowDefaultsXmlTag:
                        using (XmlReader subReader = reader.ReadSubtree())
                        {
                            this.ReadMotionRowDefaults(subReader);
                        }
                        break;
                }

                reader.Read();
            }

            return null;
        }

        public override void WriteXmlCollections(XmlWriter writer, LORResult result)
        {
            foreach (PropGroupMember member in this.memberList)
            {
                writer.WriteStartElement("member");
                writer.WriteAttributeString("id", member.PropOrGroup.Id);
                writer.WriteAttributeString("orientation", member.Orientation.ToString());
                writer.WriteAttributeString("top", member.Top.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("left", member.Left.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            this.WriteMotionRowDefaults(writer);
        }

        /// <summary>
        /// Clears only the lists; bounds, buffer size and NodeList keep their old values until the
        /// next update.
        /// </summary>
        internal void ClearMemberList()
        {
            this.memberList.Clear();
            this.PropListProtected.Clear();
        }

        private static List<PropGroup> GetAllSubGroups(PropGroup parentGroup)
        {
            var allSubGroups = new List<PropGroup>();
            foreach (PropGroupMember member in parentGroup.MemberList)
            {
                if (member.PropOrGroup is PropGroup sg)
                {
                    allSubGroups.Add(sg);
                    allSubGroups.AddRange(GetAllSubGroups(sg)); // Recursively check sub-members
                }
            }
            return allSubGroups;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private GroupNodeClass?[,] GetBufferMap(IEnumerable<GroupNodeClass> nodeList)
        {
            GroupNodeClass?[,] bufferMap = new GroupNodeClass[this.BufferWi, this.BufferHt];

            foreach (var item in nodeList)
            {
                foreach (var point in item.BufferPoints)
                {
                    // Every point must lie within BufferWi x BufferHt, or this throws.
                    bufferMap[point.X, point.Y] = item;
                }
            }
            return bufferMap;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private List<PropClass> GetPropList()
        {
            List<PropClass> firstProps = new List<PropClass>();
            List<PropGroup> groupsVisited = new List<PropGroup>();

            Stack<PropOrGroupBase> stack = new Stack<PropOrGroupBase>();
            stack.Push(this);

            PropOrGroupBase propOrGroup;

            while (stack.Count > 0)
            {
                propOrGroup = stack.Pop();
                if (propOrGroup is PropClass p)
                {
                    // List.Contains makes this quadratic in prop count; it keeps the first-seen
                    // order.
                    if (!firstProps.Contains(p))
                        firstProps.Add(p);
                    continue;
                }
                else
                {
                    // Keeps a visited set so a group reached twice, or a cycle, is expanded only
                    // once.
                    if (propOrGroup is PropGroup g && !groupsVisited.Contains(g))
                    {
                        groupsVisited.Add(g);
                        foreach (PropGroupMember member in g.memberList)
                        {
                            stack.Push(member.PropOrGroup);
                        }
                    }
                }
            }

            return firstProps;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private bool GetVisibility() => this.PropListProtected.Aggregate(false, (current, prop) => current | prop.IsVisible);


        // Initialization uses a delayed approach of reading in ids as strings, then resolving them after all the props and groups have been loaded.


        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void UpdateBoundaries()
        {
            try
            {
                this.UpdateBoundariesUnchecked();
            }
            catch (Exception ex)
            {
                ZenriVel.DotNetShared.LogUtils.Instance.SendErrorToLOR(this.logger, ex, "UpdateBoundaries: " + DebugInfo);
                // Rethrown after logging, so callers still see the failure.
                throw;
            }
        }

        // Updates the member props/groups list, the boundary rectangle, and the buffer size/map
        private void UpdateBoundariesUnchecked()
        {
            // If there are no member props/groups, make the boundary a 2x2 box around the group so the placement is visible
            var nodeList = new List<GroupNodeClass>();

            this.PropListProtected.Clear();

            this.bufferWi = 0;
            this.bufferHt = 0;

            // Buffer size is already 0 and PropList is empty here, so an empty group has no nodes
            // and is not visible.
            if (this.memberList.Count == 0)
            {
                this.boundaryLeft = -1f;
                this.boundaryRight = 1f;
                this.boundaryBottom = -1f;
                this.boundaryTop = 1f;
                this.isVisible = false;
                this.NodeList = ImmutableArray<GroupNodeClass>.Empty;
                return;
            }

            // Initialize the boundary coordinates
            this.boundaryLeft = 1f;
            this.boundaryRight = -1f;
            this.boundaryBottom = 1f;
            this.boundaryTop = -1f;

            foreach (PropGroupMember member in this.memberList)
            {
                // Ignore hidden props that are this group's children
                if (member.PropOrGroup is not PropClass prop || prop.IsVisible)
                {
                    this.boundaryLeft = Math.Min(this.boundaryLeft, member.PropOrGroup.BoundaryLeft);
                    this.boundaryRight = Math.Max(this.boundaryRight, member.PropOrGroup.BoundaryRight);
                    this.boundaryBottom = Math.Min(this.boundaryBottom, member.PropOrGroup.BoundaryBottom);
                    this.boundaryTop = Math.Max(this.boundaryTop, member.PropOrGroup.BoundaryTop);
                }
            }

            // Must run after the bounds are set, because Preview placement reads BoundaryLeft,
            // BoundaryBottom and the boundary size.
            var propList = this.CreateGroupNodes(nodeList);

            // Extra pass for VstackHfill
            if (this.Arrangement == PropGroupArrangement.VstackHfill)
            {
                // Buffer is built with reversed height
                // Extra pass to fill in the blank x coordinates between populated ones
                var map = this.GetBufferMap(nodeList);
                int width = map.GetLength(0);
                int height = map.GetLength(1);
                for (int y = 0; y < height; y++)
                {
                    // Find all populated x coordinates
                    var populatedXs = new List<int>();
                    for (int x = 0; x < width; x++)
                    {
                        if (map[x, y] != null) populatedXs.Add(x);
                    }

                    // A row with no populated cell has nothing to copy from, and a full row has no
                    // gap; both are skipped.
                    if (populatedXs.Count == 0 || populatedXs.Count >= width) continue; // all blank or none blank
                    for (int i = 0; i < populatedXs.Count; i++)
                    {
                        int endpoint1x = populatedXs[i];
                        int endpoint2x = populatedXs[(i + 1) % populatedXs.Count];
                        // Wrap-around distance from this populated x to the next; the last one
                        // pairs with the first, so gaps at both row ends are filled together.
                        // Example: width 10, populated 2 and 7: pair (2,7) gives 5, pair (7,2)
                        // gives (2-7+10-1)%10+1 = 5. A lone populated x pairs with itself and
                        // gives the whole width.
                        int xDiff = (endpoint2x - endpoint1x + width - 1) % width + 1;

                        for (int xs = 1; xs < xDiff; xs++) // start at 1 because the endpoints have values already
                        {
                            int affectedX = (endpoint1x + xs) % width;
                            // choose the value from the nearer endpoint
                            int endpoint = Math.Abs(endpoint1x-affectedX) <= Math.Abs(endpoint2x-affectedX) ? endpoint1x : endpoint2x;
                            GroupNodeClass endpointNode = map[endpoint, y]!;
                            // Filled cells are appended to nodeList, not written into map, so
                            // every pass reads only the original populated cells and never its own
                            // fills.
                            nodeList.Add(new GroupNodeClass(endpointNode.Prop, endpointNode.PropNode, affectedX, y)); // add it with its own x/position but the endpoint's value
                        }
                    }
                }
            }

            if (this.Arrangement == PropGroupArrangement.HstackVfill)
            {
                // Buffer is built with reversed height
                // Extra pass to fill in the blank y coordinates between populated ones
                var map = this.GetBufferMap(nodeList);
                int width = map.GetLength(0);
                int height = map.GetLength(1);
                for (int x = 0; x < width; x++)
                {
                    // Find all populated y coordinates
                    var populatedYs = new List<int>();
                    for (int y = 0; y < height; y++)
                    {
                        if (map[x, y] != null) populatedYs.Add(y);
                    }

                    if (populatedYs.Count == 0 || populatedYs.Count >= height) continue; // all blank or none blank
                    for (int i = 0; i < populatedYs.Count; i++)
                    {
                        int endpoint1y = populatedYs[i];
                        int endpoint2y = populatedYs[(i + 1) % populatedYs.Count];
                        // Same wrap-around pairing as the VstackHfill pass, along columns.
                        // Example: height 8, populated 1 and 5: pair (5,1) gives (1-5+8-1)%8+1 = 4,
                        // filling 6, 7 and 0.
                        int yDiff = (endpoint2y - endpoint1y + height - 1) % height + 1;

                        for (int ys = 1; ys < yDiff; ys++) // start at 1 because the endpoints have values already
                        {
                            int affectedY = (endpoint1y + ys) % height;
                            // choose the value from the nearer endpoint
                            int endpoint = Math.Abs(endpoint1y - affectedY) <= Math.Abs(endpoint2y - affectedY) ? endpoint1y : endpoint2y;
                            GroupNodeClass endpointNode = map[x, endpoint]!;
                            // Appended to nodeList, not to map, so later columns and pairs read
                            // only the original cells.
                            nodeList.Add(new GroupNodeClass(endpointNode.Prop, endpointNode.PropNode, x, affectedY)); // add it with its own y/position but the endpoint's value
                        }
                    }
                }
            }

            // Members can share props, so duplicates are removed; order is first appearance.
            this.PropListProtected.AddRange(propList.Distinct());
            // Reads PropListProtected, so it must come after that list is filled.
            this.isVisible = GetVisibility();
            this.NodeList = ImmutableArray.CreateRange(nodeList);
        }
     
        private List<PropClass> CreateGroupNodes(List<GroupNodeClass> nodeList)
        {
            // For x/y placement of the children
            int xOffset = 0, yOffset = 0;

            var propList = new List<PropClass>();

            switch (this.Arrangement)
            {
                case PropGroupArrangement.None:
                    // Groups without an arrangement only collect the props of their members; no nodes are placed
                    foreach (PropGroupMember member in this.memberList)
                    {
                        // A None group still passes up the props of its members, so PropList stays
                        // filled even when no nodes are placed.
                        propList.AddRange(member.PropOrGroup.PropList);
                    }
                    break;

                case PropGroupArrangement.Horizontal:
                    // To support blank area in bottom that looks good, buffer height is max of all child heights
                    bufferWi = MemberList.Sum(member => member.BufferWi);
                    bufferHt = MemberList.Max(member => member.BufferHt);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Initialize member with the parent group
                        var offset = new SKSizeI(xOffset, 0);

                        member.InitParentGroup(nodeList, propList, pt => pt + offset);
                        xOffset += member.BufferWi;
                    }
                    break;

                case PropGroupArrangement.HorizontalTop:
                    // To support blank area in bottom that looks good, buffer height is max of all child heights
                    bufferWi = MemberList.Sum(member => member.BufferWi);
                    bufferHt = MemberList.Max(member => member.BufferHt);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Shorter members are pushed up so their tops line up with the group top,
                        // since y grows upward.
                        var offset = new SKSizeI(xOffset, this.bufferHt - member.BufferHt);

                        // Initialize member with the parent group
                        member.InitParentGroup(nodeList, propList, pt => pt + offset);
                        xOffset += member.BufferWi;
                    }
                    break;

                case PropGroupArrangement.HstackVfill:
                    bufferWi = MemberList.Sum(member => member.BufferWi);
                    bufferHt = MemberList.Max(member => member.BufferHt);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Copied for the same reason as localOffsetY: the lambda must not see the
                        // updated xOffset.
                        int localOffsetX = xOffset;

                        // Initialize member with the parent group
                        member.InitParentGroup(nodeList, propList,pt =>
                        {
                            // Stretches each member to the full group height by integer division.
                            // Example: group height 10, member height 4, y 3 gives 3*10/4 = 7. A
                            // member with zero height divides by zero here.
                            var yConverted = pt.Y * bufferHt / member.BufferHt;
                            var xConverted = pt.X + localOffsetX;
                            return new SKPointI(xConverted, yConverted);
                        });
                        xOffset += member.BufferWi;
                    }
                    break;

                case PropGroupArrangement.Vertical:
                    // To support blank area in right that looks good, buffer width is max of all child widths
                    bufferWi = MemberList.Max(member => member.BufferWi);
                    bufferHt = MemberList.Sum(member => member.BufferHt);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Initialize member with the parent group
                        var offset = new SKSizeI(0, yOffset);

                        member.InitParentGroup(nodeList, propList, pt => pt + offset);
                        yOffset += member.BufferHt;
                    }
                    break;

                case PropGroupArrangement.Nested:
                case PropGroupArrangement.VstackHfill:
                    bufferWi = MemberList.Max(member => member.BufferWi);
                    bufferHt = MemberList.Sum(member => member.BufferHt);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Captures the offset before the loop advances it; the lambda may run
                        // after yOffset changes.
                        int localOffsetY = yOffset;

                        // Initialize member with the parent group
                        member.InitParentGroup(nodeList, propList, pt =>
                        {
                            // Stretches each member to the full group width. Example: group width
                            // 12, member width 5, x 4 gives 48/5 = 9. A zero member width divides
                            // by zero.
                            var xConverted = pt.X * this.bufferWi / member.BufferWi;
                            var yConverted = pt.Y + localOffsetY;
                            return new SKPointI(xConverted, yConverted);
                        });
                        yOffset += member.BufferHt;
                    }
                    break;

                case PropGroupArrangement.Custom:
                    // Width and height reach the farthest member edge. Example: Left 3 and width 7
                    // need a width of 10.
                    bufferWi = MemberList.Max(member => member.BufferWi + member.Left);
                    bufferHt = MemberList.Max(member => member.BufferHt + member.Top);

                    foreach (PropGroupMember member in this.MemberList)
                    {
                        // Members with no buffer area are skipped so they place no nodes and
                        // collect no props.
                        if (member.BufferWi > 0 && member.BufferHt > 0)
                        {
                            // The map is actually stored y flipped, so the top in preview is the bottom in the array
                            // Buffer map misinterprets the custom arrangement heights unless the height is capped within bounds
                            var offsetY = Math.Max(0, bufferHt - (member.Top + member.BufferHt));
                            var offset = new SKSizeI(member.Left, offsetY);

                            // Initialize member with the parent group
                            member.InitParentGroup(nodeList, propList, pt => pt + offset);
                        }
                    }
                    break;

                case PropGroupArrangement.Preview:
                    // Preview collects props from every nested level directly, so member
                    // arrangements are not used.
                    propList.AddRange(GetPropList());
                    // One cell per 1/PreviewResMultiplier of preview space, plus one so the far
                    // boundary edge falls inside the buffer. Example: width 2.0, factor 1
                    // (multiplier 25) gives 51 cells.
                    bufferWi = (int)(BoundaryWidth * PreviewResMultiplier) + 1;
                    bufferHt = (int)(BoundaryHeight * PreviewResMultiplier) + 1;
                    var resMult = PreviewResMultiplier;

                    foreach (var item in propList)
                    {
                        foreach (var node in item.NodeList)
                        {
                            // Some nodes can have no screen coordinates
                            if (node.ScreenCoords.Count > 0)
                            {
                                // Truncation maps each node into 0..bufferWi-1, given that all
                                // screen coords lie inside the boundary computed above.
                                int newX = (int)((node.ScreenCoords[0].ScreenX - BoundaryLeft) * resMult);
                                int newY = (int)((node.ScreenCoords[0].ScreenY - BoundaryBottom) * resMult);

                                nodeList.Add(new GroupNodeClass(item, node, newX, newY));
                            }
                        }
                    }

                    break;
            }
            return propList;
        }

        private static readonly string[] LayoutColors = new string[] { "#E1C340", "#4CD7D0", "#A4E8E0", "#F8EA8C" };

        public static readonly PropertyInfo[] XmlProperties = ZenriVel.DotNetShared.XmlUtils.GetPublicProperties(typeof(PropGroup));

        // These attributes are used only for reading in XML.
        // When ready, the initMemberList is used to actually initialize the memberList.
        private class InitMemberInfo
        {
            public InitMemberInfo(string id, GroupMemberOrientation orientation, int top, int left)
            {
                this.PropOrGroupId = id;
                this.Orientation = orientation;
                this.Top = top;
                this.Left = left;
            }

            internal string PropOrGroupId
            {
                get;
            }

            public GroupMemberOrientation Orientation
            {
                get;
            }

            public int Top
            {
                get;
            }

            public int Left
            {
                get;
            }
        }
    }
}
