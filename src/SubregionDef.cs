/*
 * Describes which part of a buffer something covers: the whole buffer, a rectangle in percent
 * units, or a list of custom points. The three Set methods switch the mode, raise Update and
 * report whether anything changed. UpdateFrom copies another definition through those setters, so
 * listeners are notified on copies too. ReadXML and WriteXML round-trip the definition through the
 * subx/suby/subw/subh or subc attributes, using invariant culture so decimal separators survive
 * across locales.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

public enum SubregionType
{
	none, 
	rectangle,
	custom
}

public class SubregionDef {
	/// <summary>
	/// A single shared instance that is created in entire-buffer mode, because Type starts at its
	/// default value, none.
	/// </summary>
	public static readonly SubregionDef Default = new SubregionDef();

	public List<SKPoint> CustomCoordinates { get; } = new List<SKPoint>();

	/// <summary>
	/// Only Type changes here, so SubregionPct and CustomCoordinates keep their old values, which
	/// every mode but the active one ignores. Update fires even when nothing changed; the return
	/// value is the only change signal.
	/// </summary>
	public bool SetEntireBuffer() {
		bool result = Type != SubregionType.none;
		Type = SubregionType.none;
		OnUpdate(EventArgs.Empty);
		return result;
	}

	public bool SetRectangle(SKRect subregionPct) {
		// SKRect equality compares all four edges, so any edge moving counts as a change.
		bool result = Type != SubregionType.rectangle || SubregionPct != subregionPct;
		Type = SubregionType.rectangle;
		SubregionPct = subregionPct;
		OnUpdate(EventArgs.Empty);
		return result;
	}

	public bool SetCustom(List<SKPoint> customPoints) {
		// The list is cleared and refilled, never replaced, so callers holding CustomCoordinates
		// keep seeing the current points.
		bool result = Type != SubregionType.custom || !CustomCoordinates.SequenceEqual(customPoints);
		Type = SubregionType.custom;
		CustomCoordinates.Clear();
		CustomCoordinates.AddRange(customPoints);
		OnUpdate(EventArgs.Empty);
		return result;
	}

	public bool UpdateFrom(SubregionDef? otherDef) {
		// Returning early on the same instance also keeps SetCustom from clearing the list it is
		// copying from.
		if (ReferenceEquals(this, otherDef)) {
			return false;
		}

		if (otherDef != null) {
			switch (otherDef.Type) {
				case SubregionType.rectangle:
					return SetRectangle(otherDef.SubregionPct);
				case SubregionType.custom:
					return SetCustom(otherDef.CustomCoordinates);
			}
		}

		// A null source and a source in none mode both end here, resetting to the entire buffer.
		return SetEntireBuffer();
	}

	/// <summary>
	/// Matching is loose: rectangles match when each of left, top, width and height differ by less
	/// than 0.01, and custom regions match when only their point counts agree, whatever the
	/// coordinates.
	/// </summary>
	public bool CloselyMatches(SubregionDef? otherDef) {
		if (otherDef == null) {
			return false;
		}

		if (Type != otherDef.Type) {
			return false;
		}

		switch (Type) {
			case SubregionType.custom:
				return CustomCoordinates.Count == otherDef.CustomCoordinates.Count;
			case SubregionType.rectangle:
				return MathF.Abs(SubregionPct.Left - otherDef.SubregionPct.Left) < 0.01f && MathF.Abs(SubregionPct.Top - otherDef.SubregionPct.Top) < 0.01f && MathF.Abs(SubregionPct.Width - otherDef.SubregionPct.Width) < 0.01f && MathF.Abs(SubregionPct.Height - otherDef.SubregionPct.Height) < 0.01f;
			case SubregionType.none:
				return true;
			default:
				return false;
		}
	}

	public void ReadXML(XmlReader reader) {
		var subx = reader.GetAttribute("subx");
		var suby = reader.GetAttribute("suby");
		var subw = reader.GetAttribute("subw");
		var subh = reader.GetAttribute("subh");
		var subc = reader.GetAttribute("subc");
		// subc takes precedence over the rectangle attributes. For "0.1,0.2;0.5,0.9" two points
		// are read; empty or malformed pairs are skipped, so a list with no valid pair still sets
		// custom mode with zero points.
		if (!string.IsNullOrEmpty(subc)) {
			var coords = new List<SKPoint>();
			var pairs = subc.Split(';');
			foreach (var pair in pairs) {
				if (!string.IsNullOrEmpty(pair)) {
					var xy = pair.Split(',');
					if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Any, CultureInfo.InvariantCulture, out float x) && float.TryParse(xy[1], NumberStyles.Any, CultureInfo.InvariantCulture, out float y)) {
						coords.Add(new SKPoint(x, y));
					}
				}
			}

			SetCustom(coords);
		}
		else if (!string.IsNullOrEmpty(subx) && !string.IsNullOrEmpty(suby) && !string.IsNullOrEmpty(subw) && !string.IsNullOrEmpty(subh) && float.TryParse(subx, NumberStyles.Any, CultureInfo.InvariantCulture, out float subxf) && float.TryParse(suby, NumberStyles.Any, CultureInfo.InvariantCulture, out float subyf) && float.TryParse(subw, NumberStyles.Any, CultureInfo.InvariantCulture, out float subwf) && float.TryParse(subh, NumberStyles.Any, CultureInfo.InvariantCulture, out float subhf)) {
			SetRectangle(SKRect.Create(subxf, subyf, subwf, subhf));
		}
		else {
			SetEntireBuffer();
		}
	}

	public void WriteXML(XmlWriter writer) {
		// None mode writes no attributes, which ReadXML reads back as the entire buffer, so the
		// round trip holds.
		switch (Type) {
			case SubregionType.rectangle:
				writer.WriteAttributeString("subx", SubregionPct.Left.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("suby", SubregionPct.Top.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("subw", SubregionPct.Width.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("subh", SubregionPct.Height.ToString(CultureInfo.InvariantCulture));
				break;
			case SubregionType.custom: {
				{
					var points = new List<string>();
					foreach (var pt in CustomCoordinates) {
						var x = pt.X.ToString(CultureInfo.InvariantCulture);
						var y = pt.Y.ToString(CultureInfo.InvariantCulture);
						points.Add(x + "," + y);
					}

					writer.WriteAttributeString("subc", string.Join(";", points));
				}
				break;
			}
		}
	}

	public override string ToString() {
		return Type.ToString();
	}

	protected virtual void OnUpdate(EventArgs e) {
		Update?.Invoke(this, e);
	}

	public event EventHandler Update;

	public SubregionType Type { get; private set; }

	public SKRect SubregionPct { get; private set; }
}
