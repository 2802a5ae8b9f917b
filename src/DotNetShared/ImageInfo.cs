using System.Xml;

namespace ZenriVel.DotNetShared;

/// <summary>
/// An image embedded in the preview file as base64: its bytes and the decoded picture.
/// </summary>
public class ImageInfo
{
    private ImageInfo(byte[] rawBytes, SKBitmap firstImage)
    {
        RawBytes = rawBytes;
        FirstImage = firstImage;
    }

    public byte[] RawBytes { get; }

    public SKBitmap? FirstImage { get; }

    /// <summary>
    /// Reads the base64 content of the element the reader is on, and leaves the reader on its end
    /// tag. Throws when the content is not an image.
    /// </summary>
    public static ImageInfo LoadXML(XmlReader reader, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var text = string.Empty;
        if (!reader.IsEmptyElement)
        {
            reader.Read();
            text = reader.ReadContentAsString();
        }

        var bytes = Convert.FromBase64String(text.Trim());
        var bitmap = SKBitmap.Decode(bytes) ?? throw new InvalidDataException("The embedded data is not an image");
        return new ImageInfo(bytes, bitmap);
    }
}
