namespace ZenriVel.Preview;

public class ShapeStars_Nested(PropClass prop) : ShapeWithOffset(prop)
{
	[field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	protected override ShapeParameter[] ParmInfo { get; } =
	[
		new ShapeParameter(5, 1000, 50, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 1"), // star 1
		new ShapeParameter(0, 1000, 30, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 2"), // star 2
		new ShapeParameter(0, 1000, 20, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 3"), // star 3
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 4"), // star 4
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 5"), // star 5
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 6"), // star 6
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 7"), // star 7
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 8"), // star 8
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 9"), // star 9
		new ShapeParameter(0, 1000, 0, shape => $"{shape.NumberLabel}{shape.NodeLabel} on Star 10"), // star 10
		new ShapeParameter(0, 1, 0, _ => "Effects start at: (0=start location, 1=bottom)") // ParmIndex_EffectsStart
	];

	public override string[] StartLocations
	{
		get
		{
			// only real LORs are supported
			if (Prop.StringType != PropStringType.RGB) return StartLocationsNA;
			return startLocations;
		}
	}

	/// <summary>
	///     only allow "top" or "bottom" in transparts
	/// </summary>
	private readonly string[] startLocations =
	[
		"Bottom-CW",
		"Bottom-CCW",
		"Top-CW",
		"Top-CCW"
	];

	public const int NumPoints = 5;

	private readonly List<int> lightsPerString = [];

	/////////////////////////////////////////////////////////////////////////

	public override string CheckForErrors()
	{
		// The base class errors take priority; later checks run only while no error has been
		// found.
		var result = base.CheckForErrors();

		if (string.IsNullOrEmpty(result) && lightsPerString.Count == 0)
		{
			result = "No stars have lights defined.";
		}

		// star count must continuously increase or decrease
		if (string.IsNullOrEmpty(result) && !lightsPerString.IsIncreasingOrder() && !lightsPerString.IsDecreasingOrder())
		{
			result = "String lengths must continuously increase or decrease.";
		}

		return result;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void UpdateNodesPerString()
    {
        // Both lists are rebuilt from scratch, so repeated calls do not accumulate entries.
        NodesPerStringList.Clear();
        lightsPerString.Clear();

        // NOTE: last parameter is the effects start setting, do not add lights for it!
        lightsPerString.AddRange(ParmInfo.Take(ParmCount - 1).Where(p => p.Value > 0).Select(p => p.Value));

        // Non-RGB stars count as one node each, as a bus carrying all of that star's lights.
        NodesPerStringList.AddRange(lightsPerString.Select(p => Prop.IsRgbPixels ? p: 1 /*bus*/));
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
	{
		using var font = new SKFont(DiagramTypefaceStandard, 12);
		using var textPaint = CreateDiagramTextPaint(font);
		using var borderPaint = CreateDiagramLinePaint();

		var numStars = NodesPerStringList.Count;
		var start = Prop.StartLocation;

		var outRad = Math.Min(wi, ht) / 2f - 4;
		var inRad = (float)ColorUtils.InnerStarRadius(outRad);
		// Each nested star in the diagram is drawn 1/8 of the outer radius smaller than the
		// previous one. Any star whose radius drops to 1 px or below is skipped.
		var radiusStep = outRad / 8f;

		var cx = wi / 2f;
		var cy = ht / 2f;

		for (var n = 0; n < numStars; ++n)
		{
			var r = outRad - n * radiusStep;
			if (r <= 1) continue;

			var points = ColorUtils.StarPoints(NumPoints, r, cx, cy, -1);
			using var path = new SKPath();
			path.AddPoly(points);
			g.DrawPath(path, borderPaint);
		}

		if (string.IsNullOrEmpty(start)) return;

		var top = cy - outRad + 5;
		var bottom = cy + inRad + font.Size;
		switch (start)
		{
			case "Top-CW": g.DrawText("1", cx + 7, top, textPaint); break;

			case "Top-CCW": g.DrawText("1", cx - 16, top, textPaint); break;

			case "Bottom-CW": g.DrawText("1", cx - 14, bottom, textPaint); break;

			case "Bottom-CCW": g.DrawText("1", cx + 7, bottom, textPaint); break;
		}
    }

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
        // Refreshes lightsPerString first, because InitStar indexes into it by string number.
        UpdateNodesPerString();
		var stars = NodesPerStringList.Count;
		if (stars == 0) return;

		var maxLights = NodesPerStringList.Max();
		SetBufferSize(maxLights, stars);

		var radius = 0.5;
		// Radius step between stars. For 3 stars it is (3 * 0.0277 + 0.1666) / 2 ≈ 0.125, giving
		// radii 0.5, 0.375 and 0.25. With a single star it is 0.
		var radiusStep = stars > 1 ? (stars * .0277 + 0.1666) / (stars - 1) : 0f;

		int bufY;
		int yStep;

		// When counts ascend, layout starts at the innermost radius and grows outward. This keeps
		// the largest count on the outer star, and the buffer rows run upward.
		if (stars > 1 && lightsPerString.First() < lightsPerString.Last())
		{
			// Handle stars given from min to max
			radius -= radiusStep * (stars - 1);
			radiusStep = -radiusStep;

			bufY = 0;
			yStep = 1;
		}
		else
		{
			// Normal order
			bufY = stars - 1;
			yStep = -1;
		}

		for (var stringNum = 0; stringNum < stars; ++stringNum)
		{
			InitStar(radius, stringNum, bufY, nodes);
			radius -= radiusStep;
			bufY += yStep;
		}
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private void InitStar(double outerRadius, int stringNumber, int bufY, PropNodeCollection nodes)
	{
		var nodesPerStar = lightsPerString[stringNumber];
		// RGB gives one node per light with one coordinate each. Non-RGB gives one node holding
		// every light's coordinate.
		var pointsPerNode = Prop.IsRgbPixels ? 1 : nodesPerStar;
		var nodeCount = Prop.IsRgbPixels ? nodesPerStar : 1;

		var innerRadius = outerRadius / ColorUtils.StarRadiusRatio;

		var startLocation = Prop.StartLocation;
		var ch = Prop.ChannelsPerNode;
		var ringNodes = nodeCount;
		// Ten vertices, matching the fixed five points; 0.1 below is one vertex spacing.
		var vertexCount = 10;

		var top = startLocation.StartsWith("Top");
        ShapeParameter[] parms = ParmInfo;
		var effectsAtBottom = parms[parms.Length - 1].Value != 0;
		var y = top ? 0d : .5;
		var xStep = 1d / nodesPerStar;

		var x = 0;
		var xInc = 1;

		// When effects start at the bottom and the string starts at the top, buffer positions
		// shift by half the ring.
		if (effectsAtBottom && top) x = ringNodes / 2;

		if (startLocation.EndsWith("CCW"))
		{
			xStep = -xStep;
			xInc = -1;
			x = ringNodes - 1 - x;
		}

		for (var n = 0; n < ringNodes; ++n)
		{
			// Scales the node's ring position to the buffer width, which is set to the largest
			// star's light count.
			var bufX = x * BufferWi / ringNodes;
			var node = new PropNodeClass(stringNumber, ch, bufX, bufY);
			node.SetNodeChannels(n, Prop.ChannelInfo);
			nodes.AddNode(node);

			x += xInc;
			if (x < 0) x += ringNodes;
			if (x >= ringNodes) x -= ringNodes;

			for (var _ = 0; _ < pointsPerNode; _++)
			{
				var dist = (int)(vertexCount * y) % vertexCount;
				var nextDist = (dist + 1) % vertexCount;
				var runner1 = dist / 10d;
				var runner2 = nextDist / 10d;
				var mult = (y - runner1) / 0.1;

				var rad1 = dist % 2 == 0 ? outerRadius : innerRadius;
				var rad2 = nextDist % 2 == 0 ? outerRadius : innerRadius;

				var x1 = rad1 * Math.Sin(runner1 * 2 * Math.PI);
				var y1 = rad1 * Math.Cos(runner1 * 2 * Math.PI);
				var x2 = rad2 * Math.Sin(runner2 * 2 * Math.PI);
				var y2 = rad2 * Math.Cos(runner2 * 2 * Math.PI);

				var possX = (x2 - x1) * mult + x1;
				var possY = (y2 - y1) * mult + y1;
				node.AppendScreenCoord((float)possX, (float)possY);

				y += xStep;
				if (y >= 1) y--;
				if (y < 0) y++;
			}
		}
	}
}
