/*
 * Models text pieces of a slide; Bullet is the concrete kind defined alongside the base class.
 * Bullet reads its glyph, size, colour and font from a PowerPoint text range and places itself
 * beside the text using ruler margins and rotation. It then writes an MXML Text element. Wrap
 * stores the text origin and the X and Y offsets it computed. ApplyUpwardText and
 * ApplyDownwardText reuse those stored values to turn the marker for vertical text, so they must
 * be called after Wrap.
 */
using System;
using System.Xml;
using System.Drawing;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

using ppt2swf.utils;
using System.Drawing.Text;

namespace ppt2swf.arc.shapes
{
	public enum TextDirection
    {
        Rotation, Stacked, Upward, Downward
    };
	
	
	abstract class BaseTextShape : BaseShape, ITextShape
	{

		protected string _text = "";

        protected double _fontSize;

        protected string _fontName = "";

        protected TextDirection _textDir;

		protected int _color;


        public TextDirection Direction
        {
            get { return _textDir; }
            set { _textDir = value;}
        }

        public string Text
        {
            get { return _text; }
        }

        public double FontSize
        {
            get { return _fontSize; }
        }

        public abstract void Wrap(PowerPoint.TextRange tr);

        public abstract void ApplyUpwardText();

        public abstract void ApplyDownwardText();

        protected void WriteFontProperties(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("fontSize",XmlConvert.ToString(_fontSize));
			writer.WriteAttributeString("fontFamily",_fontName);
			writer.WriteAttributeString("color",Ppt2SwfUtils.colorToString(_color));
            writer.WriteAttributeString("condenseWhite", "false");
			writer.WriteAttributeString("selectable","false");
		}

        //Get bounds
        protected Box GetBounds(PowerPoint.TextRange tr)
        {    
            double left;
            double top;
            double width;
            double height;
            float x1;
            float y1;
            float x2;
            float y2;
            float x3;
            float y3;
            float x4;
            float y4;
            tr.RotatedBounds(out x1, out y1, out x2, out y2, out x3, out y3, out x4, out y4);
            left = x1;
            top = y1;
            // Width is the distance from the first corner to the second, and height the distance
            // from the second to the third, so rotation does not distort the size. For example,
            // corners (0,0) and (3,4) give a width of 5. The first corner becomes the box's left
            // and top.
            width = (double)Math.Sqrt((double)((y2 - y1) * (y2 - y1) + (x2 - x1) * (x2 - x1)));
            height = (double)Math.Sqrt((double)((y3 - y2) * (y3 - y2) + (x3 - x2) * (x3 - x2)));
            return new Box(left, top, width, height);
        }
	}

    //Reflects one line paragraph
    class Bullet : BaseTextShape
    {
        double _leftMargin;

        double _firstMargin;

        double _textLeft;

        double _textTop;

        double _offsetX;
        double _offsetY;

        public ITextShape AttachedText;

        public override void Wrap(PowerPoint.TextRange tr)
        {
            PowerPoint.TextFrame txtfrm = null;

            try
            {
                txtfrm = (PowerPoint.TextFrame)tr.Parent;
                // Margins of the range's indent level are clamped to at least -9. If the parent is
                // not a TextFrame, the cast throws and the exception is swallowed, so the margins
                // keep their earlier values (zero on a new object).
                _leftMargin = Math.Max(txtfrm.Ruler.Levels[tr.IndentLevel].LeftMargin, -9);
                _firstMargin = Math.Max(txtfrm.Ruler.Levels[tr.IndentLevel].FirstMargin, -9);
            }
            catch (InvalidCastException) { }

            PowerPoint.BulletFormat bulletFormat = tr.Runs(1, 1).ParagraphFormat.Bullet;

            _text = "";

            _fontSize = bulletFormat.Font.Size;
            if (bulletFormat.UseTextColor == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                _color = tr.Runs(1, 1).Font.Color.RGB;
            }
            else
            {
                _color = bulletFormat.Font.Color.RGB;
            }

            // Picture bullets and any unlisted bullet type keep Arial. Picture bullets are drawn
            // as one fixed character, while unlisted types get empty text.
            string font = "Arial";
            switch (bulletFormat.Type)
            {
                case PowerPoint.PpBulletType.ppBulletNumbered:
                    font = bulletFormat.Font.Name;
                    _text = BulletUtils.convertNumberFormat(bulletFormat.Style, bulletFormat.Number);
                    break;
                case PowerPoint.PpBulletType.ppBulletPicture:
                    _text = char.ConvertFromUtf32(0x2022);
                    break;
                case PowerPoint.PpBulletType.ppBulletUnnumbered:
                    font = bulletFormat.Font.Name;

                    if (font.ToUpper().Contains("WINGDINGS"))
                    {
                        // For Wingdings fonts, codes below 0xF021 are raised by 0xF000. The raised
                        // value is written back to the PowerPoint bullet format, so the
                        // presentation itself is changed.
                        if (bulletFormat.Character < 0xF021)
                        {
                            bulletFormat.Character = bulletFormat.Character + 0xF000;
                        }
                        _text = char.ConvertFromUtf32(bulletFormat.Character);
                    }
                    else
                    {
                        _text = char.ConvertFromUtf32(bulletFormat.Character);
                    }

                    break;
            }

            this._fontName = FontTracker.getFontAlias(font, false, false, _text);

            //Calculate text bounds
            Box rect = GetBounds(tr);
            this._textLeft = rect.Left;
            this._textTop = rect.Top;
 
            //Calculate bullet position
            this.Left = GetBulletX(tr, bulletFormat);
            this.Top = GetBulletY(tr, bulletFormat);
        }

        public override void WriteMxml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Text", "http://www.adobe.com/2006/mxml");
            
            this.WritePosition(writer);

            writer.WriteAttributeString("text", _text);

            WriteFontProperties(writer);

            writer.WriteEndElement();
        }

        protected virtual double GetBulletX(PowerPoint.TextRange tr, PowerPoint.BulletFormat bf)
        {
            // The gap is the larger of the hanging indent and half the bullet font size, scaled by
            // the absolute cosine of the rotation. For example, margins 0 and 18 with size 20 give
            // 18; at 60 degrees that becomes 9, so the bullet sits 9 left of the text.
            _offsetX = Math.Max(Math.Abs(_firstMargin - _leftMargin), bf.Font.Size / 2);

            double angle = Rotation * Math.PI / 180;
            _offsetX *= Math.Abs(Math.Cos(angle));

            return _textLeft - _offsetX;
        }

        protected virtual double GetBulletY(PowerPoint.TextRange tr, PowerPoint.BulletFormat bf)
        {
            // cos(rotation + 90) equals -sin(rotation). At 0 degrees the offset is about zero; at
            // 90 degrees it is minus the font size.
            double an = Math.Cos(((Rotation + 90) % 360) * Math.PI / 180);
            _offsetY = bf.Font.Size * an;
            return _textTop + _offsetY;
        }

        public override void ApplyUpwardText()
        {
            // Places the bullet at the text origin plus the stored offsets with their axes
            // swapped, and swaps width and height. It then turns the bullet back 90 degrees and
            // shifts it by its new width along the angle from before the turn.
            this.Left = _textLeft + _offsetY;
            this.Top = _textTop + _offsetX;

            double angle = Rotation * Math.PI / 180;
            double width = this.Width;
            this.Width = this.Height;
            this.Height = width;

            Rotation -= 90;

            Left += Width * Math.Sin(angle);
            Top += Width * Math.Cos(angle);
        }

        public override void ApplyDownwardText()
        {
            double angle = ((Rotation + 90) * Math.PI / 180);
            if (AttachedText != null)
            {
                Box box = AttachedText.Box;
                _textLeft = box.Right;
                _textTop = box.Top;

                double offX = _offsetX * Math.Cos(angle) + _offsetY *  Math.Sin(angle);
                double offY = _offsetX * Math.Sin(angle) + _offsetY * Math.Cos(angle);

                Left = _textLeft + offY;
                Top = _textTop + offX;
            }

            double width = this.Width;
            this.Width = this.Height;
            this.Height = width;

            Rotation += 90;
        }
     }
}
