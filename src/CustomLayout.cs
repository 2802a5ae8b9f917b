using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// The editable grid behind the custom, advanced, snowflake and 360-panel shapes. Each cell holds
/// string * 1000 + node, with the string counted from 0 and the node from 1; 0 is an empty cell.
/// Row 0 of <see cref="GridArray"/> is the top row of the grid, which is also the first row of the
/// grid text.
/// </summary>
public class CustomLayout
{
    private const int StringMultiplier = 1000;
    private const char RowSeparator = ';';
    private const char CellSeparator = ',';

    private IReadOnlyList<int> nodesPerString = Array.Empty<int>();

    /// <summary>
    /// The owner and title are those of the grid editor, which is not part of this library.
    /// </summary>
    public CustomLayout(ShapeBase owner, string title)
    {
    }

    /// <summary>
    /// Number of grid columns. SetGrid widens it to the longest row of the text.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// Number of grid rows. SetGrid raises it to the row count of the text.
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// The cells, indexed [row][column]; row 0 is the top. Null until a grid is set. Every row
    /// holds Width cells.
    /// </summary>
    internal ShapeCustomNode[]?[]? GridArray { get; private set; }

    /// <summary>
    /// Index is the 0-based string number, value the number of nodes on that string (its highest
    /// node number). Strings with no cells below the highest string count 0.
    /// </summary>
    public IReadOnlyList<int> NodesPerString => nodesPerString;

    /// <summary>
    /// Size with the grid's proportions, the longer side being 1; a 4 x 2 grid gives (1, 0.5).
    /// </summary>
    public SKSize DefaultSize
    {
        get
        {
            if (Width <= 0 || Height <= 0)
            {
                return new SKSize(1, 1);
            }

            return Width >= Height
                ? new SKSize(1f, (float)Height / Width)
                : new SKSize((float)Width / Height, 1f);
        }
    }

    /// <summary>
    /// Replaces the grid from text: rows separated by ';' (top row first), cells by ','. An empty
    /// or unparsable cell is 0. Width and Height grow to hold the text, and shorter rows are filled
    /// with empty cells. Null or empty text clears the grid.
    /// </summary>
    public void SetGrid(string grid)
    {
        if (string.IsNullOrEmpty(grid))
        {
            GridArray = null;
            nodesPerString = Array.Empty<int>();
            return;
        }

        var rows = grid.Split(RowSeparator);
        var cells = rows.Select(r => r.Split(CellSeparator)).ToArray();
        Height = Math.Max(Height, cells.Length);
        Width = Math.Max(Width, cells.Max(c => c.Length));

        var array = new ShapeCustomNode[]?[Height];
        for (var y = 0; y < Height; y++)
        {
            var row = new ShapeCustomNode[Width];
            if (y < cells.Length)
            {
                for (var x = 0; x < cells[y].Length; x++)
                {
                    row[x] = CreateNode(ParseCell(cells[y][x]));
                }
            }

            array[y] = row;
        }

        GridArray = array;
        UpdateNodesPerString();
    }

    /// <summary>
    /// Copies the size and the cells into another layout.
    /// </summary>
    public void CopyTo(CustomLayout target)
    {
        target.Width = Width;
        target.Height = Height;
        target.GridArray = GridArray?.Select(row => (ShapeCustomNode[]?)row?.Clone()).ToArray();
        target.nodesPerString = nodesPerString;
    }

    public void ReadXmlAttributes(XmlReader reader)
    {
        if (int.TryParse(reader.GetAttribute("GridWidth"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                out var width))
        {
            Width = Math.Max(0, width);
        }

        if (int.TryParse(reader.GetAttribute("GridHeight"), NumberStyles.Integer, CultureInfo.InvariantCulture,
                out var height))
        {
            Height = Math.Max(0, height);
        }

        var grid = reader.GetAttribute("GridData");
        if (grid != null)
        {
            SetGrid(grid);
        }
    }

    public void WriteXmlAttributes(XmlWriter writer)
    {
        writer.WriteAttributeString("GridWidth", Width.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("GridHeight", Height.ToString(CultureInfo.InvariantCulture));
        if (GridArray != null)
        {
            writer.WriteAttributeString("GridData", GetGridString());
        }
    }

    private static int ParseCell(string cell)
    {
        return int.TryParse(cell.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;
    }

    /// <summary>
    /// For example, 2008 is string 2 (0-based) and node 8, which is node number 7 counted from 0.
    /// </summary>
    private static ShapeCustomNode CreateNode(int value)
    {
        if (value <= 0)
        {
            return new ShapeCustomNode(value, 0, 0);
        }

        return new ShapeCustomNode(value, (value - 1) / StringMultiplier, (value - 1) % StringMultiplier);
    }

    /// <summary>
    /// The grid in the SetGrid format, empty cells written as 0.
    /// </summary>
    private string GetGridString()
    {
        if (GridArray == null)
        {
            return string.Empty;
        }

        return string.Join(RowSeparator, GridArray.Select(row => row == null
            ? string.Empty
            : string.Join(CellSeparator, row.Select(cell => cell.StringAndNodeNum.ToString(CultureInfo.InvariantCulture)))));
    }

    private void UpdateNodesPerString()
    {
        var counts = new List<int>();
        foreach (var row in GridArray ?? Array.Empty<ShapeCustomNode[]?>())
        {
            if (row == null)
            {
                continue;
            }

            foreach (var cell in row)
            {
                if (cell.StringAndNodeNum <= 0)
                {
                    continue;
                }

                while (counts.Count <= cell.StringNum)
                {
                    counts.Add(0);
                }

                counts[cell.StringNum] = Math.Max(counts[cell.StringNum], cell.NodeNum + 1);
            }
        }

        nodesPerString = counts.AsReadOnly();
    }
}
