namespace ZenriVel.Preview
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using SkiaSharp;

	/// <summary>Contains the information about a prop or group in a
	/// group.</summary>
	/// <remarks>Used when initializing group elements as well as showing group
	/// member sizes.</remarks>
	[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
	public class PropGroupMember
	{
		/// <summary>PropGroupMember constructor.</summary>
		/// <param name="propOrGroup">Prop or Group to use as child element in group.</param>
		/// <param name="orientation">Orientation of child element to use in group.</param>
		/// <param name="top">Top coordinate of child in group.</param>
		/// <param name="left">Left coordinate of child in group.</param>
		public PropGroupMember(
			PropOrGroupBase propOrGroup,
			GroupMemberOrientation orientation,
			int top,
			int left)
		{
			this.PropOrGroup = propOrGroup;
			this.Orientation = orientation;
			this.Top = top;
			this.Left = left;
		}

		/// <summary>Gets the prop or group associated with this member.</summary>
		public PropOrGroupBase PropOrGroup { get; }

		/// <summary>Gets the orientation we are using for this prop or group.</summary>
		public GroupMemberOrientation Orientation { get; }

		/// <summary>Gets the top coordinate to use for this member in a group.</summary>
		public int Top { get; }

		/// <summary>Gets the left coordinate to use for this member in a group.</summary>
		public int Left { get; }

		/// <summary>Gets the actual width of the rendering buffer for this
		/// element in this group.</summary>
		/// <remarks>If the element is being rotated, then the buffer height of
		/// the element becomes the buffer width of the group element.</remarks>
		internal int BufferWi =>
			this.Orientation is GroupMemberOrientation.rotate_left or GroupMemberOrientation.rotate_right
				? this.PropOrGroup.BufferHt
				: this.PropOrGroup.BufferWi;

		/// <summary>Gets the actual height of the rendering buffer for this
		/// element in this group.</summary>
		/// <remarks>If the element is being rotated, then the buffer width of
		/// the element becomes the buffer height of the group element.</remarks>
		internal int BufferHt =>
			this.Orientation is GroupMemberOrientation.rotate_left or GroupMemberOrientation.rotate_right
				? this.PropOrGroup.BufferWi
				: this.PropOrGroup.BufferHt;

		/// <inheritdoc/>
		public override string ToString() => this.PropOrGroup.Name + "/" + this.Orientation.ToString();

		/// <summary>Fetches the collection of nodes that are used in this group.</summary>
		/// <param name="groupNodes">List that represents the final collection of group nodes.</param>
		/// <param name="processedProps">Unique collection of child props that we need to merge to produce the final
		/// parent prop or group collection.</param>
		/// <param name="offsetFunc">
		/// Function provided by the <see cref="PropGroup"/> initialization process
		/// to fix the coordinate.
		/// </param>
		/// <remarks>If the element comes from a group, the node list is
		/// effectively a copy of the nodes in that group.</remarks>
		internal void InitParentGroup(
			List<GroupNodeClass> groupNodes,
			List<PropClass> processedProps,
			Func<SKPointI, SKPointI> offsetFunc)
		{
			// A prop contributes its own nodes directly; each becomes a new group node so the
			// prop's buffer points are never changed by placement.
			if (this.PropOrGroup is PropClass prop)
			{
				switch (this.Orientation)
				{
					case GroupMemberOrientation.flip_horizontal:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// Mirrors across the prop width; the -1 keeps the result
								// zero-based, so with BufferWi 10, X 0 maps to 9 and X 9 maps to
								// 0.
								var newPoint = new SKPointI((prop.BufferWi - 1) - bufferPt.X, bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.flip_vertical:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// Mirrors across the prop height; with BufferHt 5, Y 1 maps to 3.
								var newPoint = new SKPointI(bufferPt.X, (prop.BufferHt - 1) - bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_180:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// Both axes mirrored, which equals a half turn; with a 10x5
								// buffer, point (2,1) maps to (7,3).
								var newPoint = new SKPointI(
									(prop.BufferWi - 1) - bufferPt.X,
									(prop.BufferHt - 1) - bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_left:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// The new X comes from the old Y and the new Y from the old X,
								// which is why BufferWi and BufferHt swap for this orientation;
								// with BufferHt 5, point (2,1) maps to (3,2).
								var newPoint = new SKPointI((prop.BufferHt - 1) - bufferPt.Y, bufferPt.X);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_right:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// Counterpart of rotate_left: new X is the old Y and new Y counts
								// down from the old width; with BufferWi 10, point (2,1) maps to
								// (1,7).
								var newPoint = new SKPointI(bufferPt.Y, (prop.BufferWi - 1) - bufferPt.X);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					default:
						foreach (var node in prop.NodeList)
						{
							var newGroupNode = new GroupNodeClass(prop, node);
							foreach (var bufferPt in node.BufferPoints)
							{
								// No orientation change, so points only receive the group offset.
								newGroupNode.BufferPoints.Add(offsetFunc(bufferPt));
							}

							groupNodes.Add(newGroupNode);
						}

						break;
				}

				// The prop is appended even if it is already in the list, so callers that need
				// each prop once must remove duplicates.
				processedProps.Add(prop);
			}
			else if (this.PropOrGroup is PropGroup group)
			{
				// A nested group is flattened: each of its already-placed nodes is re-placed using
				// the nested group's own buffer size, keeping the link to the originating prop and
				// prop node.
				switch (this.Orientation)
				{
					case GroupMemberOrientation.flip_horizontal:
						foreach (var node in group.NodeList)
						{
							// The group node is rebuilt from its source prop and prop node, so the
							// nested group's point lists are read but never changed.
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								var newPoint = new SKPointI((group.BufferWi - 1) - bufferPt.X, bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.flip_vertical:
						foreach (var node in group.NodeList)
						{
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								var newPoint = new SKPointI(bufferPt.X, (group.BufferHt - 1) - bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_180:
						foreach (var node in group.NodeList)
						{
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								var newPoint = new SKPointI(
									(group.BufferWi - 1) - bufferPt.X,
									(group.BufferHt - 1) - bufferPt.Y);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_left:
						foreach (var node in group.NodeList)
						{
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								var newPoint = new SKPointI((group.BufferHt - 1) - bufferPt.Y, bufferPt.X);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					case GroupMemberOrientation.rotate_right:
						foreach (var node in group.NodeList)
						{
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								var newPoint = new SKPointI(bufferPt.Y, (group.BufferWi - 1) - bufferPt.X);
								newGroupNode.BufferPoints.Add(offsetFunc(newPoint));
							}

							groupNodes.Add(newGroupNode);
						}

						break;

					default:
						foreach (var node in group.NodeList)
						{
							var newGroupNode = new GroupNodeClass(node.Prop, node.PropNode);
							foreach (var bufferPt in node.BufferPoints)
							{
								newGroupNode.BufferPoints.Add(offsetFunc(bufferPt));
							}

							groupNodes.Add(newGroupNode);
						}

						break;
				}

				// Adds every prop of the nested group, which can repeat props also reached through
				// other members.
				processedProps.AddRange(group.PropList);
			}
		}
	}
}
