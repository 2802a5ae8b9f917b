namespace ZenriVel.Preview
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Serialization;
	using ZenriVel.DotNetShared;
	using SkiaSharp;

	/// <summary>Defines the properties and methods needed by a prop or group.</summary>
	/// <remarks>A lot of these properties only exist at the root level and
	/// only need to be referenced when working with root elements.</remarks>
	#pragma warning disable CA1506
	[Obfuscation(Exclude = true)]
	public abstract class PropOrGroupBase : DotNetShared.NameIdCollection.SharedObjectBase
	{
		/// <summary>The default value for the effect bulb size.</summary>
		public const int EffectBulbSizeDefault = 1;

		/// <summary>The maximum allowed value for the effect bulb size.</summary>
		public const int EffectBulbSizeMax = 10;

		/// <summary>A constant holding the tag name for the motion row defaults collection.</summary>
		protected const string MotionRowDefaultsXmlTag = "MotionRowDefaults";

		/// <summary>Holds the value associated with the EffectBulbSize property.</summary>
		[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
		private float effectBulbSize = EffectBulbSizeDefault;

		/// <summary>
		/// Starts empty so Tag never returns null through the getter.
		/// </summary>
		private string tag = string.Empty;

		/// <summary>Initializes a new instance of the <see cref="PropOrGroupBase"/> class.</summary>
		/// <param name="newid">A unique string Id to apply to the prop or group.</param>
		protected PropOrGroupBase(string newid)
			: base(newid)
		{
			// PropList is a live read-only view, so later changes to PropListProtected appear in
			// it.
			this.PropList = this.PropListProtected.AsReadOnly();
		}

		/// <summary>
		/// Gets the actual height of the rendering buffer for the prop or group.
		/// </summary>
		/// <remarks>This is the actual height of the buffer, which is a
		/// combination of (rounded up) display boundaries and potential
		/// rotation.</remarks>
		public abstract int BufferHt { get; }

		/// <summary>
		/// Gets the actual width of the rendering buffer for the prop or group.
		/// </summary>
		/// <remarks>This is the actual width of the buffer, which is a
		/// combination of (rounded up) display boundaries and potential
		/// rotation.</remarks>
		public abstract int BufferWi { get; }

		/// <summary>Gets the node list for this prop or group.</summary>
		/// <remarks>This is a generic form of the NodeList property that is used in displaying info dumps and generic
		/// coordinate loops.  Specific elements use specific, non-generic collections.</remarks>
		public abstract IEnumerable<IPropOrGroupNode> NodeListGeneric { get; }

		/// <summary>Gets a value indicating whether we are configured as an
		/// item not included in a group.</summary>
		public abstract bool IsGroupNone { get; }

		/// <summary>Gets a value indicating whether this is a subprop prop or not.</summary>
		public abstract bool IsSubProp { get; }

		/// <summary>Gets a value indicating whether the prop should be included for shows.</summary>
		public abstract bool IsVisible { get; }

		/// <summary>Gets a value indicating whether or not this prop can have motion rows.</summary>
		/// <remarks>Props can have motion rows, groups can't.</remarks>
		public abstract bool CanHaveMotionRows { get; }

		/// <summary>Gets a value indicating whether we should automatically create a
		/// default motion row for this prop.</summary>
		public abstract bool CreateDefaultMotionRow { get; }

		/// <summary>
		/// Gets the value of the bottom most point on the prop or group's image
		/// buffer.
		/// </summary>
		[XmlIgnore]
		public abstract float BoundaryBottom { get; }

		/// <summary>Gets the value of the left most point
		/// on the prop or group's image buffer.</summary>
		[XmlIgnore]
		public abstract float BoundaryLeft { get; }

		/// <summary>Gets the value of the right most point on the prop or group's image
		/// buffer.</summary>
		[XmlIgnore]
		public abstract float BoundaryRight { get; }

		/// <summary>Gets the value of the top most point on the prop or group's image
		/// buffer.</summary>
		[XmlIgnore]
		public abstract float BoundaryTop { get; }

		/// <summary>Gets a text element that displays additional debugging information for debug builds.</summary>
		/// <remarks>This is a property rather than a method so the debug build is optimized away for release builds and
		/// so calling code doesn't have to worry about platform specific issues.</remarks>
		public abstract string DebugInfo { get; }

		/// <summary>Gets the sizing information/type name about this
		/// element.</summary>
		public abstract string TypeNameSize { get; }

		/// <summary>Gets the node count for the element.</summary>
		/// <remarks>Some things cache the node count when the node list is
		/// initialized.  Others calculate it when they need to.</remarks>
		public abstract int NodeCount { get; }

		/// <summary>Gets a default size that can be used to generate controls for this prop or group.</summary>
		public abstract SKSize DefaultSize { get; }

		/// <summary>Gets the total number of channels used by this element.</summary>
		public abstract int TotalChannels { get; }

		/// <summary>Gets the amount of intensity data for a single frame for this element.</summary>
		/// <remarks>Used for memory management when loading sequences.</remarks>
		public abstract int IntensityEntrySize { get; }

		/// <summary>Gets the collection of default motion rows associated with this prop or group.</summary>
		[XmlIgnore]
		public List<MotionRowDefault> MotionRowDefaults { get; } = new List<MotionRowDefault>();

		/// <summary>Gets an array of all the root props used by this grouping of
		/// elements.</summary>
		/// <remarks>For props, it's basically just the underlying props.  For groups, it's the mix of all the
		/// props used in the group.</remarks>
		public ReadOnlyCollection<PropClass> PropList { get; }

		/// <summary>Gets a collection of the props associated with this element.</summary>
		/// <remarks>Initialized as part of the derived classes and used to build the read only collection returned in
		/// <see cref="PropList"/>.</remarks>
		protected List<PropClass> PropListProtected { get; } = new List<PropClass>();

		/// <summary>A handler for when the update event has fired.</summary>
		public event EventHandler? OnUpdate;

		/// <summary>Gets or sets the size of the effect display element.</summary>
		/// <remarks>When rendering in a preview, this controls the size of the display element that's created.</remarks>
		public float EffectBulbSize
		{
			get
			{
				return this.effectBulbSize;
			}

			set
			{
				// Values are clamped to 0.1 through EffectBulbSizeMax, so 0 becomes 0.1 and 15
				// becomes 10.
				this.effectBulbSize = Math.Clamp(value, 0.1f, EffectBulbSizeMax);
			}
		}

		/// <summary>Gets or sets a string to be associated with this prop or group.</summary>
		public string Tag
		{
			get
			{
				return this.tag;
			}

			set
			{
				// Leading and trailing spaces are removed; a null value throws.
				this.tag = value.Trim();
			}
		}

		/// <summary>Gets a value indicating the time when this element was last initialized.</summary>
		[XmlIgnore]
		public DateTime LastInitTime { get; protected set; }

		/// <summary>
		/// Gets the value of the center point between left and right.
		/// </summary>
		public float CenterX
		{
			get
			{
				// Midpoint of the boundaries; with left 2 and right 6, CenterX is 4.
				return (this.BoundaryLeft + this.BoundaryRight) / 2;
			}
		}

		/// <summary>
		/// Gets the value of the middle point between top and bottom.
		/// </summary>
		public float CenterY
		{
			get
			{
				return (this.BoundaryTop + this.BoundaryBottom) / 2;
			}
		}

		/// <summary>Gets the boundary height of the element.</summary>
		public float BoundaryHeight => this.BoundaryTop - this.BoundaryBottom;

		/// <summary>Gets the boundary width of the element.</summary>
		public float BoundaryWidth => this.BoundaryRight - this.BoundaryLeft;

		/// <summary>Gets a string combining the name and size of this element.</summary>
		public string NameAndSize => this.Name + " (" + this.BufferWi.ToString() + "x" + this.BufferHt.ToString() + ")";

		/// <summary>Returns a collection of distinct props from the collection of props and groups.</summary>
		/// <param name="items">The items to process.</param>
		/// <returns>The collection of distinct props.</returns>
		[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
		public static PropClass[] DistinctProps(IEnumerable<PropOrGroupBase> items)
		{
			var processedProps = new List<PropClass>();
			foreach (var item in items)
			{
				processedProps.AddRange(item.PropList);
			}

			// Distinct keeps the first occurrence and removes props shared by several items.
			return processedProps.Distinct().ToArray();
		}

		/// <summary>Retrieves a distinct list of PropGroup from the list of items passed in.</summary>
		/// <param name="items">The list of items to use.</param>
		/// <returns>A collection of distinct PropGroup's.</returns>
		[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
		public static PropGroup[] DistinctGroups(IEnumerable<PropOrGroupBase> items)
		{
			var processedGroups = new List<PropGroup>();
			foreach (var item in items.OfType<PropGroup>())
			{
				// Subgroups come before their parent, and Distinct keeps the first place, so a
				// group shared by several parents is kept once.
				processedGroups.AddRange(item.GetAllSubGroups());
				processedGroups.Add(item);
			}

			return processedGroups.Distinct().ToArray();
		}

		/// <summary>Gets the center coordinate as an SKPoint object.</summary>
		/// <returns>The SKPoint.</returns>
		public SKPoint GetCenter() => new SKPoint(this.CenterX, this.CenterY);

		/// <summary>Checks to determine if the provided point lies inside the prop box.</summary>
		/// <param name="x">The X coordinate to check.</param>
		/// <param name="y">The Y coordinate to check.</param>
		/// <returns>True if so, and false if not.</returns>
		[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
		public bool InsideBoundingBox(double x, double y)
		{
			double xmin = this.BoundaryLeft;
			double xmax = this.BoundaryRight;
			double ymin = this.BoundaryBottom;
			double ymax = this.BoundaryTop;

			// Boxes narrower than 0.06 are widened evenly to 0.06 so thin or zero-width elements
			// can still be hit; a width of 0.02 grows by 0.02 on each side.
			var shortfall = 0.06 - (xmax - xmin);
			if (shortfall > 0)
			{
				xmin -= shortfall / 2;
				xmax += shortfall / 2;
			}

			shortfall = 0.06 - (ymax - ymin);
			if (shortfall > 0)
			{
				ymin -= shortfall / 2;
				ymax += shortfall / 2;
			}

			// The edges count as inside.
			return xmin <= x && x <= xmax && ymin <= y && y <= ymax;
		}

		/// <summary>
		/// Moves the prop by the specified X and Y coordinates.
		/// </summary>
		/// <remarks>Implementation will handle moving the prop and warping the
		/// prop display elements as necessary.</remarks>
		/// <param name="dx">X delta to use for moving the item.</param>
		/// <param name="dy">Y delta to use for moving the item.</param>
		public abstract void MoveBy(float dx, float dy);

		/// <summary>Rotates the prop that matches the dims of the specified prop at the specified center
		/// point.</summary>
		/// <param name="centerX">X point to use as center of rotation.</param>
		/// <param name="centerY">Y point to use as center of rotation.</param>
		/// <param name="deltaRadians">Amount to rotate item by.</param>
		public abstract void RotateBy(double centerX, double centerY, double deltaRadians);

		/// <summary>Determines the channel layout for the node connections.</summary>
		/// <param name="showEmptyCells">Indicates whether to show empty cells.</param>
		/// <returns>The HTML to display the colors.</returns>
		public abstract string ChannelLayoutHtml(bool showEmptyCells);

		/// <summary>Serializes the collection of Motion Row Defaults associated with this prop to the XmlWriter.</summary>
		/// <param name="writer">The output writer.</param>
		public void WriteMotionRowDefaults(XmlWriter writer)
		{
			// No element is written when the list is empty, so an empty collection is not written
			// to the file.
			if (this.MotionRowDefaults.Count > 0)
			{
				writer.WriteStartElement(MotionRowDefaultsXmlTag);
				foreach (var mrd in this.MotionRowDefaults)
				{
					writer.WriteStartElement("MotionRowDefault");
					writer.WriteAttributeString("id", mrd.Id);
					writer.WriteAttributeString("name", mrd.Name);
					mrd.Subregion.WriteXML(writer);
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>Reads the motion row defaults from the XmlReader and returns the results in our MotionRowDefaults
		/// collection.</summary>
		/// <param name="reader">The input reader.</param>
		protected void ReadMotionRowDefaults(XmlReader reader)
		{
			// Reads until the reader ends, so this reads past the end of the MotionRowDefaults
			// element to whatever the reader has left.
			while (reader.Read())
			{
				if (reader.IsStartElement() && reader.Name == "MotionRowDefault")
				{
					// The id attribute is assumed present; the name falls back to an empty string.
					var mrd = new MotionRowDefault(reader.GetAttribute("id")!)
					{
						Name = reader.GetAttribute("name") ?? string.Empty,
					};
					mrd.Subregion.ReadXML(reader);
					// Rows are appended, so reading twice without clearing doubles the list.
					this.MotionRowDefaults.Add(mrd);
				}
			}
		}

		/// <summary>Fires the on update event.</summary>
		/// <param name="e">Event arguments associated with the event.</param>
		protected virtual void OnElementUpdate(EventArgs e)
		{
			this.OnUpdate?.Invoke(this, e);
		}
	}
}
