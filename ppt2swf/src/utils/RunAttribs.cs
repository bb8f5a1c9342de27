/*
 * Captures one text run's font name, size, colour and style flags, and writes them as HTML-style
 * FONT markup. OpenFont and CloseFont must be paired on the same writer. equals lets a caller
 * reopen the font only when the style changes.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;

namespace ppt2swf.utils
{
  class RunAttribs
  {
    public string fontName;
    public double fontSize;
    public string color;
    public bool isBold;
    public bool isItalic;
    public bool isUnderlined;
    public bool isSubscript;
    public bool isSuperscript;
    public bool isOpen;

    /// <summary>
    /// Only msoTrue counts as set; any other tri-state value reads as false.
    /// </summary>
    public RunAttribs(TextRange tr)
    {
      fontName = tr.Font.NameAscii;
      fontSize = tr.Font.Size;
      color = Ppt2SwfUtils.colorToString(tr.Font.Color.RGB);
      isBold = (tr.Font.Bold == Microsoft.Office.Core.MsoTriState.msoTrue);
      isItalic = (tr.Font.Italic == Microsoft.Office.Core.MsoTriState.msoTrue);
      isUnderlined = (tr.Font.Underline == Microsoft.Office.Core.MsoTriState.msoTrue);
      isSubscript = (tr.Font.Subscript == Microsoft.Office.Core.MsoTriState.msoTrue);
      isSuperscript = (tr.Font.Superscript == Microsoft.Office.Core.MsoTriState.msoTrue);
    }

    /// <summary>
    /// For example, a bold italic Arial 12 run opens FONT with FACE Arial and the style
    /// font-size:12pt;, then b, then i, so the text sits inside both. The flags must not change
    /// before CloseFont, because it closes elements according to the same flags.
    /// </summary>
    public void OpenFont(XmlWriter runWriter)
    {
      runWriter.WriteStartElement("FONT");
      runWriter.WriteAttributeString("FACE", fontName);
      runWriter.WriteAttributeString("style", "font-size:" + XmlConvert.ToString(fontSize) + "pt;");
      runWriter.WriteAttributeString("color", color);

      if (isBold)
      {
        runWriter.WriteStartElement("b");
      }
      if (isItalic)
      {
        runWriter.WriteStartElement("i");
      }
      if (isUnderlined)
      {
        runWriter.WriteStartElement("u");
      }
      if (isSubscript)
      {
        runWriter.WriteStartElement("sub");
      }
      if (isSuperscript)
      {
        runWriter.WriteStartElement("sup");
      }

      isOpen = true;
    }

    public void CloseFont(XmlWriter runWriter)
    {
      // isOpen makes a second close, or a close without an open, do nothing.
      if (!isOpen)
      {
        return;
      }
      // Ends the style elements in the reverse of the order they were opened, then ends FONT.
      if (isSuperscript)
      {
        runWriter.WriteEndElement();
      }
      if (isSubscript)
      {
        runWriter.WriteEndElement();
      }
      if (isUnderlined)
      {
        runWriter.WriteEndElement();
      }
      if (isItalic)
      {
        runWriter.WriteEndElement();
      }
      if (isBold)
      {
        runWriter.WriteEndElement();
      }
      runWriter.WriteEndElement();
      isOpen = false;
    }

    /// <summary>
    /// Compares every captured attribute except isOpen. A null argument returns false.
    /// </summary>
    public bool equals(RunAttribs ra)
    {
      if (ra == null)
      {
        return false;
      }
      if (this.fontName != ra.fontName || this.fontSize != ra.fontSize || this.color != ra.color)
      {
        return false;
      }
      if (this.isBold != ra.isBold || this.isItalic != ra.isItalic || this.isUnderlined != ra.isUnderlined)
      {
        return false;
      }
      if (this.isSubscript != ra.isSubscript || this.isSuperscript != ra.isSuperscript)
      {
        return false;
      }

      return true;

    }
  }
}
