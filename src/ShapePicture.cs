/*
 * Shows one image as a prop with exactly one single-channel node. The image's raw bytes are saved
 * as base64 in a picture XML element and read back through ImageInfo.LoadXML. Assigning a
 * different Picture sets PictureChanged, which stays true until something sets it back. UpdateNode
 * rotates and scales the four corners of a unit square, keeps the results in ScaledCorners and
 * uses their extent as the node's boundary. PaintShapeDiagram draws the image centred, and shrinks
 * it only when it does not fit the area.
 */
#nullable disable
using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapePicture : ShapeWithOffset
    {
        /// <summary>
        /// Corners of a square of side 1 centred on zero, in the order (-,-), (-,+), (+,+), (+,-).
        /// </summary>
        private static readonly SKPoint[] Corners;
        /// <summary>
        /// Created only when a picture first fails to load.
        /// </summary>
        private ILogger logger;
        private ImageInfo picture;

        protected override ShapeParameter[] ParmInfo { get; } = Array.Empty<ShapeParameter>();

        static ShapePicture()
        {
            Corners = new[] {
                new SKPoint(-.5f, -.5f), new SKPoint(-.5f, .5f),
                new SKPoint(.5f, .5f),   new SKPoint(.5f, -.5f)
            };
        }

        public ShapePicture(PropClass prop) : base(prop)
        {
            // Each instance gets its own copy, so UpdateNode can overwrite it without touching the
            // shared static corners.
            ScaledCorners = new SKPoint[Corners.Length];
            Array.Copy(Corners, ScaledCorners, Corners.Length);
        }

        public override string[] StartLocations => StartLocationsNA;

        public ImageInfo Picture
        {
            get => picture;
            set
            {
                // Assigning a value that compares equal to the current one leaves PictureChanged
                // as it is.
                if (picture != value)
                {
                    picture = value;
                    PictureChanged = true;
                }
            }
        }

        public bool PictureChanged { get; set; }

        public SKPoint[] ScaledCorners { get; }

        internal override void InitShape(PropNodeCollection nodes)
        {
            nodes.CreateNodes(1, 1, Prop.ChannelsPerNode, Prop.IsRgbPixels, Prop.ChannelInfo);

            // Each created node gets its own buffer column on a single row.
            int numNodes = nodes.Nodes.Count;
            SetBufferSize(numNodes, 1);
            for (int i = 0; i < numNodes; ++i)
            {
                nodes.Nodes[i].UpdateBufferPoint(i, 0);
            }
        }

        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            // Nothing is drawn when there is no image or when the area is zero or negative.
            if (Picture?.FirstImage is not { } img || width <= 0 || height <= 0)
            {
                return;
            }

            // An image that fits is drawn at its own size, never enlarged.
            if (img.Width <= width && img.Height <= height)
            {
                // Center it in the available space
                float x = (width - img.Width) / 2.0f;
                float y = (height - img.Height) / 2.0f;
                g.DrawBitmap(img, x, y);
            }
            else // scale it so that it fits entirely within the available space
            {
                // Compute how much we need to scale the image by so that it fits within the available space
                float scale = Math.Min((float)width / img.Width, (float)height / img.Height);
                using SKBitmap scaled = new(Convert.ToInt32(img.Width * scale), Convert.ToInt32(img.Height * scale), false);
                // Example: a 400x200 image in a 100x100 area gives scale min(0.25, 0.5) = 0.25, a
                // 100x50 bitmap and an offset of (0, 25).
                float x = (width - scaled.Width) / 2.0f;
                float y = (height - scaled.Height) / 2.0f;
                // If scaling fails, nothing is drawn.
                if (img.ScalePixels(scaled, SKFilterQuality.High))
                {
                    g.DrawBitmap(scaled, x, y);
                }
            }
        }

        public override string CheckForErrors()
        {
            // Checks run in this order and return the first failure; the base checks run only
            // after all three pass.
            if (Prop.StringType != PropStringType.Traditional)
            {
                return "This shape cannot be used with RGB pixels";
            }
            if (Prop.TraditionalType != PropTraditionalType.Multicolor_string_1_ch)
            {
                return "This shape requires Multicolor_string_1_ch";
            }
            if (Prop.NodeCount != 1 || Prop.ChannelsPerNode != 1)
            {
                return "This shape must have exactly 1 channel defined";
            }
            return base.CheckForErrors();
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override void WriteSubElements(XmlWriter writer)
        {
            base.WriteSubElements(writer);
            if (Picture is not null)
            {
                writer.WriteStartElement("picture");
                writer.WriteBase64(Picture.RawBytes, 0, Picture.RawBytes.Length);
                writer.WriteEndElement();
            }
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override void ReadSubElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case "picture":
                    try
                    {
                        // If loading throws, the error is logged, Picture keeps its earlier value
                        // and reading goes on with the next element.
                        Picture = ImageInfo.LoadXML(reader, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        logger ??= Global.LogFactory.CreateLogger<ShapePicture>();
                        logger.LogError(ex, "reading picture for {PropName}", Prop.Name);
                    }
                    break;
                default:
                    base.ReadSubElement(reader, elementName);
                    break;
            }
        }

        internal override void UpdateNodesPerString()
        {
            UpdateNodesPerString(1, 1);
        }

        internal override int UpdateNode(PropNodeClass node)
        {
            if (Picture is null)
            {
                // Without a picture every boundary is -1 and 0 is returned; with one, the bounds
                // are filled in and 1 is returned.
                node.NodeBoundaryLeft = node.NodeBoundaryRight = node.NodeBoundaryBottom = node.NodeBoundaryTop = -1;
                return 0;
            }

            // Starting values outside any corner's reach, so the first corner sets each bound;
            // after the loop they are the min and max of the four transformed corners.
            node.NodeBoundaryLeft = 1e6f;
            node.NodeBoundaryRight = -1e6f;
            node.NodeBoundaryBottom = 1e6f;
            node.NodeBoundaryTop = -1e6f;
            for (int i = 0; i < Corners.Length; ++i)
            {
                SKPoint pt = RotateAndScale(Corners[i]);
                ScaledCorners[i] = pt;
                node.NodeBoundaryLeft = Math.Min(node.NodeBoundaryLeft, pt.X);
                node.NodeBoundaryRight = Math.Max(node.NodeBoundaryRight, pt.X);
                node.NodeBoundaryBottom = Math.Min(node.NodeBoundaryBottom, pt.Y);
                node.NodeBoundaryTop = Math.Max(node.NodeBoundaryTop, pt.Y);
            }

            return 1;
        }
    }
}
