namespace ZenriVel.Preview;

public class ShapeSpokes(PropClass prop) : ShapeWithOffset(prop)
{
	protected override ShapeParameter[] ParmInfo { get; } =
	[
		new ShapeParameter(3, 100, 4, _ => "# of spokes"), // ParmIndex_SpokeCount 0
		new ShapeParameter(1, 1000, 10, shape => shape.NumberLabel + shape.NodeLabel + " per spoke"), // ParmIndex_NodesPerSpoke  1
		CreateAlternateNodesParm() // ParmIndex_Alternate 2 (must be last)
	];

	/// <summary>
	/// 8 possible properties for the 8 edges
	/// </summary>
	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private readonly string[] startLocations =
	[
		"Top-Inside-CW",
		"Top-Inside-CCW",
		"Bottom-Inside-CW",
		"Bottom-Inside-CCW",
		"Left-Inside-CW",
		"Left-Inside-CCW",
		"Right-Inside-CW",
		"Right-Inside-CCW"
	];

	public override string[] StartLocations => startLocations;

	////////////////////////////////////////////////////////////////////////////////////////////////////

	internal override void UpdateNodesPerString()
	{
		UpdateNodesPerString(ParmInfo[0].Value /*strings*/, ParmInfo[1].Value /*lights_per_string, include overbuild)*/);
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	public override void PaintShapeDiagram(SKCanvas g, int width, int height)
	{
		var radius = (height - 3f) / 2f;
		// The diagram draws at most 18 spokes, whatever the count.
		var spokeCount = Math.Min(18, ParmInfo[0].Value);

		var start = Prop.StartLocation;
		var angleStep = Radians360 / spokeCount;

		var ccw = start.EndsWith("CCW");
		// The CCW locations reverse the drawing direction.
		if (ccw) angleStep *= -1;

		float cx = width / 2f;
		float cy = height / 2f;
		float txtX, txtY;

		double angle;
		if (start.StartsWith("Left"))
		{
			txtX = cx - 16;
			txtY = cy + (ccw ? 12 : -2);
			angle = 3 * Math.PI / 2;
		}
		else if (start.StartsWith("Bottom"))
		{
			txtX = cx + (ccw ? 4 : -12);
			txtY = cy + 16;
			angle = Math.PI;
		}
		else if (start.StartsWith("Right"))
		{
			txtX = cx + 4;
			txtY = cy + (ccw ? -2 : 12);
			angle = Math.PI / 2;
		}
		else
		{
			txtX = cx + (ccw ? -12 : 4);
			txtY = cy - 4;
			angle = 0;
		}

		using var font = new SKFont(DiagramTypefaceStandard, 12);
		using var textPaint = CreateDiagramTextPaint(font);
		using var borderPaint = CreateDiagramLinePaint();

		g.DrawText("1", txtX, txtY, textPaint);
		for (var i = 0; i < spokeCount; i++)
		{
			g.DrawLine(cx, cy, (float)(cx + radius * Math.Sin(angle)), (float)(cy - radius * Math.Cos(angle)), borderPaint);
			angle += angleStep;
		}
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
		var spokes = ParmInfo[0].Value;
		var nodesPerSpoke = ParmInfo[1].Value;
		var evenPerimeter = ParmInfo[2].Value == 1;

		// With no spokes or no nodes per spoke, the collection is left empty.
		if (ParmInfo[0].Value < 1 || nodesPerSpoke < 1) return;

		var startAngle = GetStartAngleVertical(Prop.StartLocation);
		var ch = Prop.ChannelsPerNode;
		var reverse = Prop.StartLocation.EndsWith("-CW");

		if (Prop.IsRgbPixels)
		{
			SetBufferSize(spokes, nodesPerSpoke);
			for (var spokeNum = 0; spokeNum < spokes; ++spokeNum)
			{
				var nodeNum = spokeNum;
				for (var ringNum = 0; ringNum < nodesPerSpoke; ++ringNum)
				{
					var ringRadius = .5 * (ringNum + 1) / nodesPerSpoke;
					// Reverse walks spokes forward from the start angle; otherwise they run
					// backwards. Both cover one full turn across all spokes.
					var ringAngle = startAngle + Radians360 * (reverse ? spokeNum : spokes - spokeNum - 1) / spokes;
					var node = new PropNodeClass(nodeNum, ch, reverse ? spokeNum : spokes - spokeNum - 1, ringNum);
					nodes.SetChannelsAndAdd(node, ringNum, Prop.ChannelInfo, nodesPerSpoke, evenPerimeter);
					var x = (float)(ringRadius * Math.Sin(ringAngle));
					var y = (float)(ringRadius * Math.Cos(ringAngle));
					node.AppendScreenCoord(x, y, 1);
				}
			}
		}
		else
		{
			// each radius is a bus
			SetBufferSize(ParmInfo[0].Value, 1);
			// x is declared outside the loop, so the spoke position carries over from one bus node
			// to the next.
			var x = 0;
			for (var ringNum = 0; ringNum < ParmInfo[0].Value; ++ringNum)
			{
				var y = 0;
				var yInc = 1;
				var channelNum = reverse ? ringNum : ParmInfo[0].Value - ringNum - 1;
				var node = new PropNodeClass(ringNum, ch, channelNum, 0);
				node.SetNodeChannels(0, Prop.ChannelInfo);
				nodes.AddNode(node);
				// Each bus node gets nodesPerSpoke points in a zigzag: out along one spoke, then
				// back in along the next. The bounce moves to the next spoke. With 3 per spoke, y
				// runs 0,1,2 on spoke x, then 2,1,0 on spoke x+1.
				for (var _ = 0; _ < nodesPerSpoke; ++_)
				{
					var spokeIndex = reverse ? x : spokes - x - 1;
					var angle = startAngle + Radians360 * spokeIndex / spokes;
					var radius = .5 * (y + 1) / nodesPerSpoke;
					var nodeX = (float)(radius * Math.Sin(angle));
					var nodeY = (float)(radius * Math.Cos(angle));
					node.AppendScreenCoord(nodeX, nodeY, 1);
					y += yInc;
					if (y < 0 || y >= nodesPerSpoke)
					{
						yInc = -yInc;
						y += yInc;
						x++;
					}
				}
			}
		}
	}
}
