using System.Xml;

namespace Ixmeno.Graphics.Text;

/// <summary>
/// Handles a custom markup element registered in <see cref="TextBuilder.CustomXmlHandlers"/>. The
/// reader is on the element, whose attributes it may read; the text returned (or none, for null)
/// is laid out in its place with the current formatting.
/// </summary>
public delegate string? TextXmlHandler(XmlReader element);
