namespace ZenriVel.Preview
{
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>Holds the collection of nodes that make up a prop.</summary>
	[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
	internal class PropNodeCollection
	{
		private readonly List<PropNodeClass> nodeList = new List<PropNodeClass>();

		/// <summary>Initializes a new instance of the PropNodeCollection class.</summary>
		internal PropNodeCollection() => this.Nodes = this.nodeList.AsReadOnly();

		/// <summary>Gets the prop node class associated with the first node.</summary>
		internal PropNodeClass FirstNode { get; private set; }

		/// <summary>Gets our current collection of nodes converted to an
		/// array.</summary>
		internal PropNodeClass[] ToArray => this.nodeList.ToArray();

		/// <summary>
		/// Gets a reference to our current collection of nodes for this element.
		/// </summary>
		/// <remarks>This cannot be cast to an array to get around the read only aspect.  You can't do that because you'll
		/// just change the internal content of the array, not the original collection.  The problem is that if you're
		/// mucking around with an array to fix things, what you really need is to create a new node collection.  Mucking
		/// around with the nodes could cause cross channel mismatches.</remarks>
		internal IReadOnlyList<PropNodeClass> Nodes { get; }

		/// <summary>Adds a new node to our node collection.</summary>
		/// <param name="newnode">The new node to add.</param>
		/// <param name="pixelNumber">The pixel number associated with this node.</param>
		/// <remarks>If pixelNumber is greater than 0, then it is used to set the pixel number in the node,
		/// otherwise the internal count in our list is used.</remarks>
		internal void AddNode(PropNodeClass newnode, int pixelNumber = -1)
		{
			// FirstNode is set only by the first add and is not reset when the list is cleared.
			if (this.nodeList.Count == 0)
			{
				// first node in list, save for posterity
				this.FirstNode = newnode;
			}

			this.nodeList.Add(newnode);
			// Pixel numbers of 0 or less fall back to the one-based position in the list.
			newnode.PixelNumber = pixelNumber > 0 ? pixelNumber : this.nodeList.Count;

			return;
		}

		/// <summary>Helper function that sets the channels of a new node,
		/// adds it to the list, and moves to the next node in that
		/// string.</summary>
		/// <param name="newnode">The new node to add.</param>
		/// <param name="nodeNum">The prop node number defining this node.</param>
		/// <param name="channelInfo">The channel information associated with the prop.</param>
		/// <param name="pixelsPerString">The number of pixels per string.</param>
		/// <param name="alternate">Configures whether we are alternating string
		/// direction.</param>
		internal void SetChannelsAndAdd(
			PropNodeClass newnode,
			int nodeNum,
			PropChannelInfo channelInfo,
			int pixelsPerString,
			bool alternate)
		{
			// Now check to see if we need to reverse the string
			if (alternate)
			{
				// Yup, we're alternating, so reverse the pixel position
				int absnum = nodeNum / 2;
				// With alternate strings, even indices count up from the start and odd ones count
				// down from the end; with 10 pixels per string, node numbers 0, 1, 2 and 3 become
				// 0, 9, 1 and 8.
				nodeNum = nodeNum % 2 == 0 ? absnum : pixelsPerString - 1 - absnum;
			}

			// Set the channels and add to the list
			newnode.SetNodeChannels(nodeNum, channelInfo);
			// Adding one makes the pixel number one-based, so node 0 stays above the zero cutoff
			// in AddNode.
			this.AddNode(newnode, nodeNum + 1);

			return;
		}

		/// <summary>Sorts our node collection by the known potential brightness of the channel being displayed using that
		/// node.</summary>
		/// <remarks>Needed when rendering using the Mix method.</remarks>
		internal void SortNodesByBrightness()
			=> this.nodeList.Sort((a, b) =>
			{
				// Nodes with no screen points compare as equal, so their order relative to others
				// is not defined by this sort.
				if (a.ScreenCoords.Count > 0 && b.ScreenCoords.Count > 0)
				{
					// Sorted ascending by the first point, whereas SortScreenCoordByBrightness
					// sorts points in descending order.
					return a.ScreenCoords[0].PreviewBrightness.CompareTo(b.ScreenCoords[0].PreviewBrightness);
				}
				else
				{
					return 0;
				}
			});

		/// <summary>Helper function that generates the node collection for something that has an input
		/// string layout that's generally defined as numStrings x pixelsPerString (e.g. Strip, Arch) and
		/// assigns coordinates to it based on the autocreate function.</summary>
		/// <param name="numStrings">The number of strings for this prop.</param>
		/// <param name="nodesPerString">The number if nodes per string.</param>
		/// <param name="channelsPerNode">The number of channels per node.</param>
		/// <param name="isRgbPixels">
		/// Configures whether we're to channel blend the color pixels within the autocreate node estimate function.
		/// </param>
		/// <param name="channelInfo">The channel information associated with this prop.</param>
		/// <returns>The number of final nodes to create per string after normalization.</returns>
		internal int CreateNodes(
			int numStrings,
			int nodesPerString,
			int channelsPerNode,
			bool isRgbPixels,
			PropChannelInfo channelInfo)
		{
			// Clearing the list lets the nodes be rebuilt from scratch on each call.
			this.nodeList.Clear();
			if (isRgbPixels)
			{
				// For RGB pixels, the nodes per string is always a single pixel, so the final node count is 1, and we
				// need to use the color pixel calculations
				for (int strCt = 0; strCt < numStrings; strCt++)
				{
					for (int nodeCt = 0; nodeCt < nodesPerString; nodeCt++)
					{
						// All nodes start at buffer point (0,0); positions are assigned
						// afterwards.
						var newnode = new PropNodeClass(strCt, channelsPerNode, 0, 0);
						newnode.SetNodeChannels(nodeCt, channelInfo);
						this.AddNode(newnode, -1);
					}
				}

				return 1; // on color pixel, so only 1 node
			}
			else
			{
				// Not a color pixel, nodes are arranged on a direct string path and the node count does not change
				for (int strCt = 0; strCt < numStrings; strCt++)
				{
					var newnode = new PropNodeClass(strCt, channelsPerNode, 0, 0);
					// Non-pixel strings use node number 0, so each string gets one node that takes
					// its channels from the string's start.
					newnode.SetNodeChannels(0, channelInfo);
					this.AddNode(newnode, -1);
				}

				return nodesPerString;
			}
		}
	}
}
