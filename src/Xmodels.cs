/*
 * Builds a PropClass from a model XML document, dispatching on the root element name to one
 * importer per model kind. Each importer checks the required attributes and throws
 * InvalidDataException on bad input, then creates a prop with a fixed shape name and converts the
 * node string type. For pixel props it sets a start location and fills the shape's integer
 * parameters, and only then calls Init, so the shape is built from the final parameters.
 * ProcessSubmodels runs last, handing on the motion-row limit.
 */
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using ZenriVel.DotNetShared;
using static ZenriVel.Preview.PreviewCollections;
using SkiaSharp;

namespace ZenriVel.Preview;

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public static class Xmodels {
	public static PropClass Import(XDocument xdoc, int motionRowLimit) {
		PropClass? prop = null;
		var root = xdoc.Root;
		// A missing root or a root with no attributes gives null instead of a prop; an unknown
		// element name throws NotSupportedException.
		if (root != null && root.HasAttributes) {
			prop = root.Name.LocalName switch {
				"custommodel" => ImportXlightsCustomModel(root, motionRowLimit),
				"starmodel" => ImportXlightsStarModel(root, motionRowLimit),
				"circlemodel" => ImportXlightsCircleModel(root, motionRowLimit),
				"spheremodel" => ImportXlightsSphereModel(root, motionRowLimit),
				"polylinemodel" => ImportXlightsPolyLineModel(root, motionRowLimit),
				_ => throw new NotSupportedException("This type of xLights model is not supported: " + root.Name.LocalName),
			};
		}

		return prop;
	}

	private static PropClass ImportXlightsPolyLineModel(XElement root, int motionRowLimit) {
		var nameAttr = root.Attribute("name");
		var parm2Attr = root.Attribute("parm2"); /* Nodes */
		var pointsAttr = root.Attribute("NumPoints");
		var pointData = root.Attribute("PointData");
		var dirAttr = root.Attribute("Dir");

		if (nameAttr == null || string.IsNullOrWhiteSpace(nameAttr.Value)) {
			throw new InvalidDataException("no model name specified");
		}

		if (parm2Attr == null || !int.TryParse(parm2Attr.Value, out var nodes)) {
			throw new InvalidDataException("Number of nodes not specified");
		}

		// At least two points are needed, since the segment count set below is NumPoints minus
		// one.
		if (pointsAttr == null || !int.TryParse(pointsAttr.Value, out var pointCt) || pointCt < 2) {
			throw new InvalidDataException("Number of points not specified or invalid");
		}

		if (pointData == null) {
			throw new InvalidDataException("Point data not specified");
		}

		var prop = new PropClass(null) {
			Name = nameAttr.Value,
			ShapeName = "Lines-Connected",
			DeviceType = LORDeviceType.Unknown
		};

		// The string type is converted before the IsRgbPixels check below reads the prop, so the
		// start location depends on the StringType attribute.
		ConvertStringType(prop, root.Attribute("StringType"));
		// Direction
		if (prop.IsRgbPixels) {
			prop.StartLocation = dirAttr is { Value: "L" } ? "Left" : "Right";
		}

		// If the created shape is not the expected type, parameters and Init are skipped and the
		// prop is still returned; the sphere, circle and star importers work the same way.
		if (prop.ShapeObject is ShapeLines__Connected lineConnected) {
			// Parameter 0 takes the segment count, for example 4 points give 3 segments, and
			// parameter 1 takes the node count.
			lineConnected.SetParmIntValue(0, pointCt-1);
			lineConnected.SetParmIntValue(1, nodes);

			var pointStrings = pointData.Value.Split(',');
			// Each point takes valuesPerPoint entries; with 3 points and 9 values the step is 3, and
			// the first two entries of each group are read as x and y.
			var valuesPerPoint = pointStrings.Length / pointCt;
			if (pointStrings.Length % pointCt != 0) {
				throw new InvalidDataException("Data length not divisible by number of points");
			}

			for (var i = 0; i < pointStrings.Length;i += valuesPerPoint) {
				if (float.TryParse(pointStrings[i], NumberStyles.Any, CultureInfo.InvariantCulture, out var x) &&
				    float.TryParse(pointStrings[i + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out var y)) {
					// Each coordinate is shifted by −0.5, so 0.75,0.25 becomes 0.25,−0.25; a pair
					// that fails to parse is skipped, so fewer points than NumPoints may be added.
					lineConnected.AddLinePoint(x - 0.5f, y - 0.5f);
				}
			}

			prop.Init();
		}

		prop.ProcessSubmodels(root, motionRowLimit);

		return prop;
	}

	private static PropClass ImportXlightsSphereModel(XElement root, int motionRowLimit) {
		var nameAttr = root.Attribute("name");
		var parm1Attr = root.Attribute("parm1"); /* Strings */
		var parm2Attr = root.Attribute("parm2"); /* Nodes Per String */
		var parm3Attr = root.Attribute("parm3"); /* Strands Per String (aka -1) */
		var startSideAttr = root.Attribute("StartSide");
		var dirAttr = root.Attribute("Dir");

		if (nameAttr == null || string.IsNullOrWhiteSpace(nameAttr.Value)) {
			throw new InvalidDataException("no model name specified");
		}

		if (parm1Attr == null || !int.TryParse(parm1Attr.Value, out var strings)) {
			throw new InvalidDataException("Number of strings not specified");
		}

		if (parm2Attr == null || !int.TryParse(parm2Attr.Value, out var nodesPerString)) {
			throw new InvalidDataException("Nodes per string not specified");
		}

		if (parm3Attr == null || !int.TryParse(parm3Attr.Value, out var strandsPerString)) {
			throw new InvalidDataException("Strands per string not specified");
		}

		var prop = new PropClass(null) {
			Name = nameAttr.Value,
			ShapeName = "Sphere",
			DeviceType = LORDeviceType.Unknown
		};

		ConvertStringType(prop, root.Attribute("StringType"));
		// Direction
		if (prop.IsRgbPixels) {
			// The start location is built as "{Top|Bottom} Back {CW|CCW}", for example StartSide
			// "B" with Dir "L" gives "Bottom Back CCW".
			var start = startSideAttr is { Value: "B" } ? "Bottom" : "Top";
			var dir = dirAttr is { Value: "L" } ? "CCW" : "CW";

			prop.StartLocation = $"{start} Back {dir}";
		}

		if (prop.ShapeObject is ShapeSphere shapeSphere) {
			shapeSphere.SetParmIntValue(0, strings);
			shapeSphere.SetParmIntValue(1, nodesPerString);
			// The strands value is stored minus one, so a strands attribute of 3 becomes parameter
			// value 2.
			shapeSphere.SetParmIntValue(2, strandsPerString - 1);
			prop.Init();
		}

		prop.ProcessSubmodels(root, motionRowLimit);

		return prop;
	}

	private static PropClass ImportXlightsCircleModel(XElement root, int motionRowLimit) {
		var nameAttr = root.Attribute("name");
		var nestAttr = root.Attribute("parm3");
		// circleSizes is read first, with LayerSizes used when it is absent.
		var circlesAttr = root.Attribute("circleSizes") ?? root.Attribute("LayerSizes");
		var startSideAttr = root.Attribute("StartSide");
		var insideoutAttr = root.Attribute("InsideOut");
		var dirAttr = root.Attribute("Dir");

		if (nameAttr == null || string.IsNullOrWhiteSpace(nameAttr.Value)) {
			throw new InvalidDataException("no model name specified");
		}

		int nestedValue;
		if (nestAttr != null && int.TryParse(nestAttr.Value, out nestedValue)) {
			// Out-of-range values are clamped, so 0 becomes 1 and 250 becomes 100; a missing or
			// unparsable parm3 gives 1.
			nestedValue = Math.Clamp(nestedValue, 1, 100);
		}
		else {
			nestedValue = 1;
		}

		if (circlesAttr == null || string.IsNullOrEmpty(circlesAttr.Value)) {
			throw new InvalidDataException("no circle sizes specified");
		}

		var circleSizes = circlesAttr.Value.Split(',');
		if (circleSizes.Length == 0) {
			throw new InvalidDataException("no circle sizes specified");
		}

		var prop = new PropClass(null) {
			Name = nameAttr.Value,
			ShapeName = "Circles Nested",
			DeviceType = LORDeviceType.Unknown
		};

		ConvertStringType(prop, root.Attribute("StringType"));
		if (prop.IsRgbPixels) {
			var start = startSideAttr is { Value: "B" } ? "Bottom" : "Top";
			// Here Dir "L" maps to CW, unlike the sphere importer, and InsideOut "1" gives Inside,
			// for example "Top-Inside-CW".
			var dir = dirAttr is { Value: "L" } ? "CW" : "CCW";
			var insideout = insideoutAttr is { Value: "1" } ? "Inside" : "Outside";

			prop.StartLocation = $"{start}-{insideout}-{dir}";
		}

		if (prop.ShapeObject is ShapeCircles_Nested circlesNested) {
			circlesNested.SetParmIntValue(0, nestedValue);

			// Parameter i takes size i−1, because parameter 0 holds the nesting count; sizes that
			// are missing or unparsable become 0.
			for (var i = 1; i < circlesNested.ParmCount; ++i) {
				var j = i - 1;
				if (j < circleSizes.Length && int.TryParse(circleSizes[j], out var val)) {
					circlesNested.SetParmIntValue(i, val);
				}
				else {
					circlesNested.SetParmIntValue(i, 0);
				}
			}

			prop.Init();
		}

		prop.ProcessSubmodels(root, motionRowLimit);

		return prop;
	}

	private static PropClass ImportXlightsStarModel(XElement root, int motionRowLimit) {
		var nameAttr = root.Attribute("name");
		var pointsAttr = root.Attribute("parm3");
		var starsAttr = root.Attribute("starSizes");
		const int maxPoints = 5;
		var startSideAttr = root.Attribute("StartSide");
		var dirAttr = root.Attribute("Dir");

		if (nameAttr == null || string.IsNullOrWhiteSpace(nameAttr.Value)) {
			throw new InvalidDataException("no model name specified");
		}

		// Only exactly 5 points is accepted; any other count, or a missing parm3, throws.
		if (pointsAttr == null || !int.TryParse(pointsAttr.Value, out var pointsValue) || pointsValue != maxPoints) {
			throw new InvalidDataException($"only stars with {maxPoints} points are supported");
		}

		if (starsAttr == null || string.IsNullOrEmpty(starsAttr.Value)) {
			throw new InvalidDataException("invalid star sizes");
		}

		var starSizes = starsAttr.Value.Split(',');
		if (starSizes.Length == 0) {
			throw new InvalidDataException("no star sizes specified");
		}

		var prop = new PropClass(null) {
			Name = nameAttr.Value,
			ShapeName = "Stars Nested",
			DeviceType = LORDeviceType.Unknown
		};

		ConvertStringType(prop, root.Attribute("StringType"));
		// Direction
		if (prop.IsRgbPixels) {
			prop.StringType = PropStringType.RGB;
			var start = startSideAttr is { Value: "B" } ? "Bottom" : "Top";

			// `is` binds tighter than `^`, so this compares (Dir is "L") with (start is Top): Top
			// with "L" gives CCW, Bottom with "L" gives CW, and Top with any other Dir gives CW.
			var dir = dirAttr is { Value: "L" } ^ start == "Top" ? "CW" : "CCW";
			prop.StartLocation = $"{start}-{dir}";
		}

		if (prop.ShapeObject is ShapeStars_Nested starsNested) {
			// Unlike circles, star sizes fill from parameter 0; extra sizes are ignored and
			// missing ones become 0.
			for (var i = 0; i < starsNested.ParmCount; ++i) {
				if (i < starSizes.Length && int.TryParse(starSizes[i], out var val)) {
					starsNested.SetParmIntValue(i, val);
				}
				else {
					starsNested.SetParmIntValue(i, 0);
				}
			}

			prop.Init();
		}

		prop.ProcessSubmodels(root, motionRowLimit);

		return prop;
	}

	private static PropClass ImportXlightsCustomModel(XElement root, int motionRowLimit) {
		var nameAttr = root.Attribute("name");
		var columnsAttr = root.Attribute("parm1");
		var customAttr = root.Attribute("CustomModel");

		const int maxGridSize = 2000;

		if (nameAttr == null || string.IsNullOrWhiteSpace(nameAttr.Value)) {
			throw new InvalidDataException("no model name specified");
		}

		// Columns must parse and be positive, and at most 2000, the same limit applied to rows.
		if (columnsAttr == null || !int.TryParse(columnsAttr.Value, out var columns) || columns <= 0) {
			throw new InvalidDataException("invalid column count");
		}

		if (columns > maxGridSize) {
			throw new InvalidDataException($"number of columns in the grid exceeds the limit of {maxGridSize}");
		}

		if (customAttr == null || string.IsNullOrWhiteSpace(customAttr.Value)) {
			throw new InvalidDataException("invalid custom grid");
		}

		// The row count is the number of ';'-separated pieces, so a trailing ';' adds one more
		// row.
		var rows = customAttr.Value.Split(';');
		if (rows.Length > maxGridSize) {
			throw new InvalidDataException($"number of rows in the grid exceeds the limit of {maxGridSize}");
		}

		var prop = new PropClass(null) {
			Name = nameAttr.Value,
			ShapeName = Shapes.CustomShapeName,
			DeviceType = LORDeviceType.Unknown
		};

		ConvertStringType(prop, root.Attribute("StringType"));

		// Unlike the other importers, a wrong shape type throws here, because the grid below
		// cannot be applied without a ShapeCustom.
		if (prop.ShapeObject is not ShapeCustom custom) {
			throw new InvalidOperationException("Unable to create custom shape");
		}

		custom.CustomGrid.Width = columns;
		custom.CustomGrid.Height = rows.Length;

		// Width and Height are set before SetGrid receives the raw attribute text.
		custom.CustomGrid.SetGrid(customAttr.Value);

		prop.Init();

		prop.ProcessSubmodels(root, motionRowLimit);

		return prop;
	}

	private static void ConvertStringType(PropClass prop, XAttribute? stringTypeAttr) {
		const string nodeAdorn = " Nodes";

		// Only values ending in " Nodes" are converted; anything else leaves the prop's string
		// type and RGB order as they were.
		if (stringTypeAttr == null || !stringTypeAttr.Value.EndsWith(nodeAdorn)) {
			return;
		}

		// For "GRB Nodes" the prefix is "GRB".
		var colorOrderPrefix = stringTypeAttr.Value.Substring(0, stringTypeAttr.Value.Length - nodeAdorn.Length);

		// The first choice that starts with the prefix, compared ordinally, wins and sets both RGB
		// type and order; if none matches, nothing changes.
		foreach (var colorOrder in ColorUtils.RGBColorOrderChoices) {
			if (colorOrder.StartsWith(colorOrderPrefix, StringComparison.Ordinal)) {
				prop.StringType = PropStringType.RGB;
				prop.RgbOrder = colorOrder;
				break;
			}
		}
	}
}
