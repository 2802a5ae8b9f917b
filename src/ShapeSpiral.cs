namespace ZenriVel.Preview;

/// <summary>
/// Abstract base class with a few useful methods for shapes
/// </summary>
public abstract class ShapeSpiral : ShapeWithOffset
{
	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private const float DefaultWidth = 0.5f;

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private readonly ShapeParameter[] parmInfoSpiral;

	/// <summary>
	/// Halves the default width so a new spiral tree is twice as tall as it is wide. The array
	/// order sets the order of the parameters.
	/// </summary>
	protected ShapeSpiral(PropClass prop) : base(prop)
	{
		ScaleX = DefaultWidth;
		parmInfoSpiral = [StringCount, LightsPerString, Revolutions, ForwardTilt, MotionEffectStart];
	}

	public override string[] StartLocations => StartLocations360Bottom;
	public override SKSize DefaultSize => new(DefaultWidth, 1f);
	protected ShapeParameter StringCount { get; } = CreateStringCountParm(1, 300, 1);
	protected ShapeParameter LightsPerString { get; } = CreateLightsPerStringParm(2, 1000, 100);
	protected ShapeParameter Revolutions { get; } = new(-250, 250, 50, _ => "Revolutions (+/-)", 1);
	protected ShapeParameter ForwardTilt { get; } = CreateTiltForwardParm();
	protected ShapeParameter MotionEffectStart { get; } = CreateMotionEffectStartParm();
	protected override ShapeParameter[] ParmInfo => parmInfoSpiral;
	protected bool EffectsStartOnLeft => MotionEffectStart.Value == 1;

	/////////////////////////////////////////////////////////////////////////

	public override string CheckForErrors()
	{
		var error = string.Empty;
		if (Revolutions.Value == 0)
		{
			error = "Cannot create a spiral tree with revolutions set to 0.";
		}
		return error;
	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
		// The start location is expected as three space-separated words. Only then does the middle
		// word set the horizontal start angle; otherwise it stays 0.
		var startAngle = 0;
		var startLocation = Prop.StartLocation;
		var parts = startLocation.Split(' ');
		if (parts.Length == 3) startAngle = StartAngleHorizontal(parts[1]);

		// Zero revolutions or no strings leaves the node collection empty. CheckForErrors reports
		// the zero-revolution case.
		if (StringCount.Value >= 1 && Revolutions.Value != 0)
		{
			InitSpiral(startLocation.EndsWith("CCW"), startAngle, nodes);
		}
	}

	internal abstract void InitSpiral(bool isLtoR, int degreeOffsetFromBack, PropNodeCollection nodes);

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	public override void PaintShapeDiagram(SKCanvas g, int width, int height)
	{
		using var font = new SKFont(DiagramTypefaceStandard, 12);
		using var textPaint = CreateDiagramTextPaint(font);
		using var borderPaint = CreateDiagramLinePaint();

		var cx = width / 2f;
		var cy = height / 2f;
		var rTree = (Math.Min(width, height) - 3f) / 2f * 0.85f;
		var rBase = rTree * 0.5;
		// The diagram is too small to draw anything useful.
		if (rBase < 3) return;

		var strings = StringCount.Value;
		var direction = Math.Sign(Revolutions.Value);
		// Revolutions as a fraction of the maximum, ignoring sign; for example 50 / 250 = 0.2.
		var revs = Math.Abs((double)Revolutions.Value / Revolutions.Maximum);
		var parts = Prop.StartLocation.Split(' ');
		if (parts.Length != 3)
		{
			textPaint.Color = SKColors.Red;
			g.DrawText("Invalid start location", 10, 11, textPaint);
			return;
		}
		if (strings <= 0)
		{
			textPaint.Color = SKColors.Red;
			g.DrawText("No strings defined", 10, 11, textPaint);
			return;
		}

		// Shifts the start angle so that 0 maps to 270 degrees, the top of the diagram, which is
		// labelled Rear.
		var angle1Back = Radians360 * (270 - StartAngleHorizontal(parts[1])) / 360d;
		var angleStep = Radians360 / strings;
		// Twist between the base and top of each drawn string: (1 - 25^-revs) * pi/3, approaching
		// pi/3 as revs grows. For revs 0.2, 25^-0.2 ≈ 0.525, giving about 0.50 rad. Its sign
		// follows Revolutions.
		var offsetStart = (1 - Math.Pow(25, -revs)) * Math.PI / 3 * direction;
		borderPaint.Color = SKColors.Gray;
		g.DrawCircle(cx, cy, rTree, borderPaint);

		if (parts[2] == "CCW"
		) angleStep = -angleStep;
		borderPaint.Color = DiagramLineColor;
		for (var stringNum = 0; stringNum < strings; ++stringNum)
		{
			var x2 = (float)(rTree * Math.Cos(angle1Back));
			var y2 = (float)(rTree * Math.Sin(angle1Back));
			var x1 = cx + rBase * Math.Cos(angle1Back + offsetStart);
			var y1 = cy + rBase * Math.Sin(angle1Back + offsetStart);
			g.DrawLine((float)x1, (float)y1, cx + x2, cy + y2, borderPaint);
			var stringLabel = (stringNum + 1).ToString();
			var textWidth = textPaint.MeasureText(stringLabel);
			// Each label sits 12% beyond the circle, centred on the string's end point.
			g.DrawText(stringLabel, cx + x2 * 1.12f - textWidth / 2f, cy + y2 * 1.12f + font.Size / 2f, textPaint);
			angle1Back += angleStep;
		}

		// draw front/back indicators
		{
			g.DrawText("Rear", 10, 11, textPaint);
			g.DrawText("Front", 10, height - 5, textPaint);
		}
	}

	internal override void UpdateNodesPerString()
	{
		UpdateNodesPerString(StringCount.Value, LightsPerString.Value);
	}
}
