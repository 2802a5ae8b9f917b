using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenriVel.Preview;

/// <summary>
/// Handler for getting all prop shape classes in this assembly.
/// All non-abstract ShapeBase subclasses are registered by their shape name.
/// </summary>
public class ShapeCollection
{
    public object[] PropDialogShapeNames { get; private set; } = Array.Empty<object>();

    private readonly ILogger logger;

    private readonly Dictionary<string, Type> propShapes = new();


    internal ShapeCollection()
    {
        logger = Global.LogFactory.CreateLogger("ShapeCollection");
    }

    public string? AdvancedShapeName { get; private set; }
    public string? CustomShapeName { get; private set; }
    public string? PictureShapeName { get; private set; }

    public bool TryGetValue(string shapeName, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Type? type)
    {
        return propShapes.TryGetValue(shapeName, out type);
    }

    internal void Load()
    {
        // scan through the ShapeX classes (subclasses of ShapeBase)
        // and register each one that is not an abstract class.
        try
        {
            var thisAssembly = Assembly.GetAssembly(typeof(ShapeBase));
            if (thisAssembly != null)
                LoadShapesFromAssembly(thisAssembly, string.Empty);

            // shape names offered in the prop dialog
            PropDialogShapeNames = propShapes.Keys.OfType<object>().ToArray();
        }
        catch (Exception ex)
        {
            LogUtils.Instance.SendErrorToLOR(logger, ex, "Loading prop shapes");
        }
    }

    private void LoadShapesFromAssembly(Assembly assembly, string prefix)
    {
        logger.LogInformation($"LoadShapesFromAssembly: {assembly}");
        var start = DateTime.Now;
        var count = 0;
        foreach (var type in assembly.GetTypes().Where(type =>
            !type.IsAbstract && type.IsSubclassOf(typeof(ShapeBase))))
        {
            string mnemonic = type.Name;
            // Strips the five-character "Shape" prefix, so ShapeBulbs registers as "Bulbs".
            if (mnemonic.StartsWith("Shape"))
                mnemonic = mnemonic[5..];
            // Type names encode display text: "_and_" becomes "&", "__" becomes "-", other "_"
            // become spaces, so ShapeCandycane__Left registers as "Candycane-Left". The "__"
            // replace must run before the single "_" one.
            var shapeName = prefix + mnemonic.Replace("_and_", "&").Replace("__", "-").Replace("_", " ");
            // On a duplicate name the first type found keeps the entry; later ones are skipped and
            // not counted.
            if (!propShapes.ContainsKey(shapeName))
            {
                propShapes.Add(shapeName, type);
                count++;
            }
            // Only the unprefixed pass records the special Custom, Advanced and Picture names.
            if (string.IsNullOrEmpty(prefix))
            {
                // Shapes exposing a CustomGrid property are either the Custom shape or an Advanced
                // one; Picture is matched by name alone.
                if (type.GetProperty("CustomGrid") != null)
                {
                    // is custom (grid has editable ranges for nodes/array, CW/CCW, H/V)
                    if (mnemonic.Equals("Custom"))
                        CustomShapeName = shapeName;
                    // is advanced/chevron
                    else if (mnemonic.Contains("Advanced"))
                        AdvancedShapeName = shapeName;
                }
                else if (mnemonic.Equals("Picture"))
                    PictureShapeName = shapeName;
            }
        }
        var elapsed = DateTime.Now - start;
        logger.LogInformation("LoadShapesFromAssembly: loaded {0} shapes in {1}", count, elapsed.TotalSeconds);
    }
}
