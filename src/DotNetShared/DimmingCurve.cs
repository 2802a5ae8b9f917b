using System.Globalization;

namespace ZenriVel.DotNetShared;

/// <summary>
/// A dimming curve: the output for each intensity 0..255, and the same on the 0..100 scale.
/// </summary>
public class DimmingCurve
{
    public DimmingCurve(string name, byte[] curve255)
    {
        Name = name;
        Curve255 = curve255;
        Curve100 = Enumerable.Range(0, 101)
            .Select(percent => (byte)Math.Round(curve255[(int)Math.Round(percent * 2.55)] / 2.55))
            .ToArray();
    }

    public string Name { get; }

    public byte[] Curve255 { get; }

    public byte[] Curve100 { get; }
}

/// <summary>
/// The dimming curves by name. The linear default always exists; Load adds one curve for each
/// "name.txt" file of the folder, holding 256 whole numbers 0..255 separated by spaces, commas or
/// line breaks.
/// </summary>
public class DimmingCurveCollection
{
    public const string DefaultCurveName = "Linear";

    private readonly Dictionary<string, DimmingCurve> curves = new(StringComparer.OrdinalIgnoreCase);

    public DimmingCurveCollection()
    {
        curves[DefaultCurveName] = new DimmingCurve(DefaultCurveName, Enumerable.Range(0, 256).Select(i => (byte)i).ToArray());
    }

    /// <summary>
    /// The curve of that name; the default curve when there is none.
    /// </summary>
    public DimmingCurve GetCurve(string name) =>
        name != null && curves.TryGetValue(name, out var curve) ? curve : curves[DefaultCurveName];

    public void Load(string? directory)
    {
        if (directory == null || !Directory.Exists(directory))
            return;

        foreach (var file in Directory.GetFiles(directory, "*.txt"))
        {
            var values = File.ReadAllText(file).Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var curve = new byte[values.Length];
            if (values.Length == 256 && values.Select((v, i) => byte.TryParse(v, CultureInfo.InvariantCulture, out curve[i])).All(ok => ok))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                curves[name] = new DimmingCurve(name, curve);
            }
        }
    }
}
