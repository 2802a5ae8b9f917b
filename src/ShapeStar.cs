namespace ZenriVel.Preview;

/// <summary>
/// Create a star shaped prop from lights arranged in a circle
/// </summary>
public class ShapeStar(PropClass prop) : ShapeWithOffset(prop)
{
	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private readonly ShapeParameter[] parmInfo =
	[
		new ShapeParameter(1, 300, 1, shape => $"Actual # of {shape.StringLabel}s"), // ParmIndex_StarCount
		new ShapeParameter(1, 1000, 50, shape => $"{shape.NumberLabel}{shape.NodeLabel} per {shape.StringLabel}"), // ParmIndex_NodeCount
		new ShapeParameter(2, 20, 5, _ => "# of Points"), // ParmIndex_NumPoints
		new ShapeParameter(5, 15, 10, _ => "Arm Thickness", 1), // ParmIndex_Thickness
		new ShapeParameter(0, 1, 0, _ => "Effects start at: (0=start location, 1=bottom)") // ParmIndex_MotionLeftOrBottom
	];

	public override string[] StartLocations
	{
		get
		{
			// only real LORs can have 1 node strings
			if (Prop.StringType != PropStringType.RGB && ParmInfo[0].Value <= 1) return StartLocationsNA;
			return startLocations;
		}
	}

	/// <summary>
	/// only allow "top" or "bottom" is transparts
	/// </summary>
	private readonly string[] startLocations =
	[
		"Top-CW",
		"Top-CCW",
		"Bottom-CW",
		"Bottom-CCW"
	];

	protected override ShapeParameter[] ParmInfo => parmInfo;

	/////////////////////////////////////////////////////////////////////////

	internal override void UpdateNodesPerString()
	{
		UpdateNodesPerString(ParmInfo[0].Value /*strings*/, ParmInfo[1].Value /* lights_per_string, include overbuild*/);
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	public override void PaintShapeDiagram(SKCanvas g, int width, int height)
	{
		using var font = new SKFont(DiagramTypefaceStandard, 12);
		using var textPaint = CreateDiagramTextPaint(font);
		using var borderPaint = CreateDiagramLinePaint();

		var numPoints = Math.Max(2, ParmInfo[2].Value);
		var start = Prop.StartLocation;

		var outRad = Math.Min(width, height) / 2f - 4;
		// The arm width follows thickness. lineSize works out to outRad * thickness / 2.618034,
		// and the diagram is skipped at 3 px or less.
		var radiusRatio = (float)(ColorUtils.StarRadiusRatio / (double)parmInfo[3].DecimalValue);
		var lineSize = outRad / radiusRatio;
		if (lineSize <= 3) return;

		var cx = width / 2f;
		var cy = height / 2f;

		var points = ColorUtils.StarPoints(numPoints, outRad, cx, cy, lineSize);
		using var path = new SKPath();
		path.AddPoly(points);
		g.DrawPath(path, borderPaint);

		if (string.IsNullOrEmpty(start)) return;

		var top = cy - outRad + 5;
		// An even number of points puts a point at the bottom. An odd number puts an inner notch
		// there, so the label sits nearer the centre.
		var bottom = numPoints % 2 == 0 ? cy + outRad - 15 : cy + lineSize;
		switch (start)
		{
			case "Top-CW":
				g.DrawText("1", cx + 7, top, textPaint);
				break;
			case "Top-CCW":
				g.DrawText("1", cx - 16, top, textPaint);
				break;
			case "Bottom-CW":
				g.DrawText("1", cx - 14, bottom, textPaint);
				break;
			case "Bottom-CCW":
				g.DrawText("1", cx + 7, bottom, textPaint);
				break;
		}
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
		if (ParmInfo[0].Value < 1) return;

		var numPoints = Math.Max(2, ParmInfo[2].Value);
		var start = Prop.StartLocation;
		var pointsPerNode = nodes.CreateNodes(ParmInfo[0].Value, ParmInfo[1].Value, Prop.ChannelsPerNode, Prop.IsRgbPixels, Prop.ChannelInfo);

		var perim = ParmInfo[0].Value * ParmInfo[1].Value;
		var ringNodes = nodes.Nodes.Count;
		SetBufferSize(ringNodes, 1);
		// Outer and inner vertices alternate, two per point. Five points give 10 vertices, each
		// 0.1 of a turn apart.
		var vertexCount = numPoints * 2;
		var vertexSpacing = 1d / vertexCount;

		var radiusRatio = ColorUtils.StarRadiusRatio / (double)parmInfo[3].DecimalValue;
		var innerRadius = .5 / radiusRatio;
		// y is the position around the star as a fraction of a turn: 0 is the top and 0.5 the
		// bottom.
		var y = start.StartsWith("Top") ? 0d : .5;
		var xStep = 1d / perim;

		var xInc = 1;
		// When effects start at the bottom but the string starts at the top, buffer positions are
		// shifted by half the ring.
		var x = ParmInfo[4].Value != 0 && start.StartsWith("Top") ? ringNodes / 2 : 0;
		if (start.EndsWith("CCW"))
		{
			xStep = -xStep;
			xInc = -1;
			x = ringNodes - 1 - x;
		}

		for (var n = 0; n < ringNodes; n++)
		{
			nodes.Nodes[n].UpdateBufferPoint(x, 0);
			x += xInc;
			if (x < 0) x += ringNodes;
			if (x >= ringNodes) x -= ringNodes;
			for (var c = 0; c < pointsPerNode; c++)
			{
				// dist is the vertex just behind y, and mult is how far y lies toward the next
				// vertex (0..1). The node is interpolated along that edge.
				var dist = (int)(vertexCount * y) % vertexCount;
				var nextDist = (dist + 1) % vertexCount;
				var runner1 = (double)dist / vertexCount;
				var runner2 = (double)nextDist / vertexCount;

				var mult = (y - runner1) / vertexSpacing;

				// Even vertices are outer tips at radius 0.5; odd vertices are inner corners at
				// innerRadius.
				var rad1 = dist % 2 == 0 ? .5 : innerRadius;
				var rad2 = nextDist % 2 == 0 ? .5 : innerRadius;

				var x1 = rad1 * Math.Sin(runner1 * 2 * Math.PI);
				var y1 = rad1 * Math.Cos(runner1 * 2 * Math.PI);
				var x2 = rad2 * Math.Sin(runner2 * 2 * Math.PI);
				var y2 = rad2 * Math.Cos(runner2 * 2 * Math.PI);

				var possX = ((x2 - x1) * mult) + x1;
				var possY = ((y2 - y1) * mult) + y1;
				nodes.Nodes[n].AppendScreenCoord((float)possX, (float)possY);

				y += xStep;
				// Wraps y back into [0, 1) in either direction.
				if (y >= 1) y--;
				if (y < 0) y++;
			}
		}
	}
}
