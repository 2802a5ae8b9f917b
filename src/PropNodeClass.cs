namespace ZenriVel.Preview
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using ZenriVel.DotNetShared;
	using SkiaSharp;

	/// <summary>A class holding information about a single prop node.</summary>
	[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
	public class PropNodeClass : IPropOrGroupNode
	{
		/// <summary>Gets our buffer coordinate list.</summary>
#pragma warning disable CA1002
		public List<SKPointI> BufferPoints { get; } = new List<SKPointI>(1);
#pragma warning restore CA1002

		/// <summary>Gets the list of screen coordinates for this node.</summary>
		public List<ScreenPoint> ScreenCoords { get; } = new List<ScreenPoint>(1);

		/// <summary>Initializes a new instance of the <see cref="PropNodeClass"/> class.</summary>
		/// <param name="stringNumber">The zero-based string number for this node.</param>
		/// <param name="channelCount">The total number of channels associated with this node.</param>
		/// <param name="bufferX">The X coordinate of this node in the buffer.</param>
		/// <param name="bufferY">The Y coordinate of this node in the buffer.</param>
		public PropNodeClass(int stringNumber, int channelCount, int bufferX, int bufferY)
		{
			// The buffer point list starts with exactly one entry, which BufferX, BufferY and
			// UpdateBufferPoint rely on as index 0.
			this.StringNum = stringNumber;
			// Channel entries start at default values until SetChannel or SetNodeChannels fills
			// them; a zero count gives an empty array and a negative count throws.
			this.Channels = new ChannelStruct[channelCount];
			this.BufferPoints.Add(new SKPointI(bufferX, bufferY));
		}

		/// <summary>Gets the number of channels in this node.</summary>
		public int ChannelCount => this.Channels.Length;

		/// <summary>Gets the X coordinate of this node in it's prop buffer.</summary>
		public int BufferX => this.BufferPoints[0].X;

		/// <summary>Gets the Y coordinate of this node in it's prop buffer.</summary>
		public int BufferY => this.BufferPoints[0].Y;

		/// <summary>Gets the prop node reference to this node if we are part of a prop group.</summary>
		/// <remarks>Since we are the node, this gets implemented as a getter that returns to us.  But we do it to fit
		/// the interface pattern for groups and props.</remarks>
		public PropNodeClass PropNode => this;

		/// <summary>Gets or sets the node number associated with this node.</summary>
		public int PixelNumber { get; set; }

		/// <summary>Gets the channel array for this node.</summary>
		public ChannelStruct[] Channels { get; }

		/// <summary>Gets the zero-based string number for this node.</summary>
		public int StringNum { get; }

		/// <summary>Gets the minimum X value that a single coordinate can have for this node.</summary>
		public float NodeBoundaryLeft { get; internal set; }

		/// <summary>Gets the maximum X value that a single coordinate can
		/// have for this node.</summary>
		public float NodeBoundaryRight { get; internal set; }

		/// <summary>Gets the minimum Y value that a single coordinate can have for this node.</summary>
		public float NodeBoundaryBottom { get; internal set; }

		/// <summary>Gets the maximum Y value that a single coordinate can have for this node.</summary>
		public float NodeBoundaryTop { get; internal set; }

		/// <summary>Helper method to add the specified coordinates to our
		/// coordinate list.</summary>
		/// <param name="x">X coordinate to add.</param>
		/// <param name="y">Y coordinate to add.</param>
		/// <param name="brightness">Maximum potential brightness of the channel being displayed in this element for this
		/// location.</param>
		public void AppendScreenCoord(float x, float y, float brightness = 1)
			=> this.ScreenCoords.Add(new ScreenPoint(x, y, brightness));

		/// <summary>Helper method to add the specified coordinates to our coordinates list.</summary>
		/// <param name="screenCoordinates">The collection of screen coordinates to append to our collection.</param>
		public void AppendScreenCoord(IEnumerable<ScreenPoint> screenCoordinates)
			=> this.ScreenCoords.AddRange(screenCoordinates);

		/// <summary>Sorts our screen coordinate collection by the potential brightness of the channel being displayed in
		/// that coordinate.</summary>
		/// <remarks>Needed when rendering using the mix method.</remarks>
		public void SortScreenCoordByBrightness()
			=> this.ScreenCoords.Sort((a, b) => b.PreviewBrightness.CompareTo(a.PreviewBrightness));

		/// <summary>Sets the device type, network, unit number, and channel
		/// number for one of the channels assigned to this node.</summary>
		/// <param name="channelIndex">0-based channel number to set (0 for red, 1 for green, and 2 for blue are
		/// the normal color channel values).</param>
		/// <param name="devtype">Device type to associate with this channel.</param>
		/// <param name="netnum">Network associated with this channel.</param>
		/// <param name="unitnum">Unit number to associate with the specified channel.</param>
		/// <param name="circuit">Starting circuit associated with the specified channel.</param>
		/// <exception cref="System.NullReferenceException">The channel array has not been initialized.</exception>
		public void SetChannel(int channelIndex, LORDeviceType devtype, int netnum, byte unitnum, int circuit)
		{
			if (this.Channels == null)
			{
				throw new System.NullReferenceException("Channel array is null");
			}

			// Index must be from 0 up to ChannelCount - 1.
			if (channelIndex < 0 || channelIndex >= this.Channels.Length)
			{
				throw new System.ArgumentOutOfRangeException(nameof(channelIndex));
			}
			else
			{
				this.Channels[channelIndex].DeviceType = devtype;
				this.Channels[channelIndex].NetworkNumber = netnum;
				this.Channels[channelIndex].UnitNumber = unitnum;
				// The circuit is narrowed to short, so values outside the short range wrap.
				this.Channels[channelIndex].Circuit = (short)circuit;
			}
		}

		/// <summary>Sets the channels associated with this node.</summary>
		/// <param name="nodeNum">The 0-based node number.</param>
		/// <param name="channelInfo">The channel information associated with the prop.</param>
		internal void SetNodeChannels(int nodeNum, PropChannelInfo channelInfo)
		{
			int channelsPerNode = this.ChannelCount;

			// First, see if we have any channels to do
			int i;
			// An unconfigured device type clears every channel to Unknown with circuit 1 instead
			// of raising an error.
			if (channelInfo.DeviceType == LORDeviceType.Unknown)
			{
				// Nothing configured, so turn off the channels
				for (i = 0; i < channelsPerNode; i++)
				{
					this.SetChannel(i, LORDeviceType.Unknown, 0, 0, 1);
				}

				return;
			}

			switch (channelInfo.DeviceType)
			{
				case LORDeviceType.LOR:
				case LORDeviceType.DMX:
					if (channelInfo.ChannelGridFormat == ChannelGridFormats.EntryPerChannel)
					{
						// In per-channel grid format each channel has its own row, so string N's
						// rows start at channelsPerNode * N; with 3 channels per node, string 2
						// uses rows 6, 7 and 8.
						int chnlidx = channelsPerNode * this.StringNum;
						for (i = 0; i < channelsPerNode; i++)
						{
							this.SetChannel(
								i,
								channelInfo.DeviceType,
								channelInfo.GetNetwork(chnlidx),
								channelInfo.GetUnitId(chnlidx),
								channelInfo.GetStartChannel(chnlidx));
							chnlidx++;
						}
					}
					else
					{
						// Strings outside the channel list leave the channels untouched rather
						// than throwing.
						if (this.StringNum >= 0 && this.StringNum < channelInfo.ChannelList.Count)
						{
							// First, get the starting network # and unit id
							var network = channelInfo.GetNetwork(this.StringNum);
							var unitId = channelInfo.GetUnitId(this.StringNum);

							// Now get the starting channel number once we
							// adjust for the node string number
							int runningChannel = channelInfo.GetStartChannel(this.StringNum) + (nodeNum * channelsPerNode);

							// Loop on resetting each channel
							switch (channelInfo.DeviceType)
							{
								case LORDeviceType.LOR:
									// Builds a zero-based running channel number across units so
									// overflow rolls into the next unit; with MaxChannels 16, unit
									// 2, start 15 and node 0, runningChannel is 30, giving unit 2 circuit
									// 15.
									runningChannel += ((unitId - 1) * channelInfo.MaxChannels) - 1;
									for (i = 0; i < channelsPerNode; i++)
									{
										this.SetChannel(
											i,
											channelInfo.DeviceType,
											network,
											(byte)((runningChannel / channelInfo.MaxChannels) + 1),
											(runningChannel % channelInfo.MaxChannels) + 1);
										// Each channel of the node takes the next circuit, moving
										// to the next unit after MaxChannels.
										++runningChannel;
									}

									break;

								case LORDeviceType.DMX:

									// done so adjust channels for network (which is how DMX sees the starting channel
									// here)
									runningChannel += ((network - 1) * channelInfo.MaxChannels) - 1;
									for (i = 0; i < channelsPerNode; i++)
									{
										this.SetChannel(
											i,
											channelInfo.DeviceType,
											(runningChannel / channelInfo.MaxChannels) + 1,
											1,
											(runningChannel % channelInfo.MaxChannels) + 1);
										++runningChannel;
									}

									break;

								default:
									break;
							}
						}
					}

					break;

				default:
					throw new System.NotSupportedException($"Device type {channelInfo.DeviceType} is not supported");
			}
		}

		/// <summary>Locates a specific channel number for this node.</summary>
		/// <param name="devtype">Device type to find.</param>
		/// <param name="netnum">Network to find.</param>
		/// <param name="unitnum">Unit Id to find.</param>
		/// <param name="circuit">Circuit number to find.</param>
		/// <returns>If found, index of the channel in our array of channels, otherwise -1 if unable to locate.</returns>
		public int FindChannel(LORDeviceType devtype, int netnum, byte unitnum, int circuit)
		{
			int chnl = -1;
			// Stops at the first match, so duplicate channel settings return the lowest index.
			for (int i = 0; i < this.ChannelCount && chnl < 0; i++)
			{
				if (this.Channels[i].DeviceType == devtype && this.Channels[i].NetworkNumber == netnum &&
					(devtype != LORDeviceType.LOR || this.Channels[i].UnitNumber == unitnum) &&
					this.Channels[i].Circuit == circuit)
				{
					chnl = i;
				}
			}

			return chnl;
		}

		/// <summary>Returns the total count of unit based channels in this node that match a specific network and
		/// Unit.</summary>
		/// <param name="network">Network to find.</param>
		/// <param name="unitId">Unit Id to find.</param>
		/// <returns>The number of channels found in this node.</returns>
		public int GetLorChannelCount(int network, int unitId)
		{
			int count = 0;
			for (int i = 0; i < this.ChannelCount; i++)
			{
				// Only LOR channels are counted; matching DMX channels are ignored.
				if (this.Channels[i].DeviceType == LORDeviceType.LOR && this.Channels[i].NetworkNumber == network &&
					this.Channels[i].UnitNumber == unitId)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>Updates this nodes buffer point to the specified value.</summary>
		/// <param name="x">Buffer X coordinate to assign.</param>
		/// <param name="y">Buffer Y coordinate to assign.</param>
		internal void UpdateBufferPoint(int x, int y) => this.BufferPoints[0] = new SKPointI(x, y);

		/// <summary>A storage class to track a single point in the preview element.</summary>
		public class ScreenPoint
		{
			private SKPoint basePt;

			/// <summary>
			/// Initializes a new instance of the <see cref="ScreenPoint"/> class.
			/// </summary>
			/// <param name="x">Screen X coordinate.</param>
			/// <param name="y">Screen Y coordinate.</param>
			/// <param name="brightness">The maximum potential brightness of the channel being displayed at this point.</param>
			public ScreenPoint(double x, double y, float brightness = 1)
			{
				this.UpdateBase(x, y);
				this.ScreenX = (float)x;
				this.ScreenY = (float)y;
				// Brightness is capped at 1 but has no lower limit.
				this.PreviewBrightness = Math.Min(1f, brightness);
				// Each point gets a fixed value from 0 to 9996 at creation, so its pseudo random
				// color choice stays stable between frames.
				this.RandomIndex = Random.Shared.Next(9997);
			}

			/// <summary>Gets the current screen X coordinate.</summary>
			public float ScreenX { get; private set; }

			/// <summary>Gets the current screen Y coordinate.</summary>
			public float ScreenY { get; private set; }

			/// <summary>Gets the maximum brightness of the channel connected to this point.</summary>
			public float PreviewBrightness { get; }

			/// <summary>Gets a random number used for pseudo random color selection.</summary>
			public int RandomIndex { get; }

			/// <summary>Gets or sets the preview bulb index for this screen point.</summary>
			public int PreviewBulbIdx { get; set; }

			/// <summary>Gets or sets the preview mix bulb index for this screen point.</summary>
			public int MixBulbIdx { get; set; }

			/// <summary>Called to set the base of the screen value before making final updates.</summary>
			/// <param name="x">Screen X coordinate to set.</param>
			/// <param name="y">Screen Y coordinate to set.</param>
			internal void UpdateBase(double x, double y) => this.basePt = new SKPoint((float)x, (float)y);

			/// <summary>Called to set the base of the screen value before making final updates.</summary>
			/// <param name="pt">Screen value to set.</param>
			internal void UpdateBase(SKPoint pt) => this.basePt = pt;

			/// <summary>Final update to a screen value.</summary>
			/// <param name="transform">Function to apply the specific transform matrix to our base value.</param>
			internal void Update(Func<SKPoint, SKPoint> transform)
			{
				// The transform always starts from the stored base point, so repeated updates do
				// not build on one another.
				var pt = transform(this.basePt);
				this.ScreenX = pt.X;
				this.ScreenY = pt.Y;
			}
		}
	}
}
