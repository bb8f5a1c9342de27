/*
 * Writes a shape's text frame as MXML Text elements, one per run or per character when needed,
 * each absolutely positioned from PowerPoint's text bounds. Placeholder-type shapes are wrapped in
 * a shape-level wrapper, and each paragraph gets its own wrapper with id shapeId_pN. AddTextRange
 * walks paragraphs, lines, words and runs, and addTextChunk reports how many characters it
 * consumed so the nested loops can advance. parCount and SHOULD_ADD_BULLET are instance state
 * shared across these calls; they give unique element ids and at most one bullet per paragraph.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using log4net;
using ppt2swf;
using ppt2swf.utils;

namespace ppt2swf.shapes {
    class PlaceHolderShape : FlashShape {

        public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

        /// <summary>
        /// Incremented by every Text and bullet element this instance writes, so the numeric suffix
        /// of each id is unique within the shape.
        /// </summary>
        protected int parCount = 0; // for processing the shape text frame
        private bool SHOULD_ADD_BULLET = true;

        public PlaceHolderShape(XmlWriter writer, Shape shape, String outDir) : base(writer, shape, outDir) {}

        /// <summary>
        /// Only shapes whose type is msoPlaceholder get the shape-level wrapper. Text is written
        /// only when the frame reports msoTrue for having a text frame.
        /// </summary>
        public override void addShape() {
            // <WorkAround>Placeholders need a special Treatment.</WorkAround>
            if(this.shape.Type == MsoShapeType.msoPlaceholder) StartWrapper();
            // </WorkAround>
            if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue) {
                addTextFrameToSwf();
            }
            // <WorkAround>
            if (this.shape.Type == MsoShapeType.msoPlaceholder) EndWrapper();
            // </WorkAround>
        }

        protected void EndWrapper()
        {
            Ppt2SwfUtils.EndWrapper(writer);
        }

        protected void StartWrapper()
        {
            // A hidden shape gets visible=false on the wrapper. The attribute has to be written
            // here, before any child element, because XmlWriter cannot add attributes to an
            // element once a child has been written.
            Ppt2SwfUtils.StartWrapper(writer, GetShapeId(), offsetX, offsetY);
            if (isHidden())
            {
                writer.WriteAttributeString("visible", "false");
            }
        }

        /// <summary>
        /// Paragraph numbers are 1-based, so the first paragraph's wrapper id is the shape id plus
        /// _p1. Visibility is checked against that paragraph id rather than the shape's.
        /// </summary>
        protected void StartParagraphWrapper(int parag) {
            String shapeID = GetShapeId() + "_p" + parag;
            Ppt2SwfUtils.StartWrapper(writer, shapeID);
            if (isHidden(shapeID)) {
                writer.WriteAttributeString("visible", "false");
            }
        }

        /**
         * Add the TextFrame to swf, considering all the levels of TextRanges: 
         * paragraph->line->word->run.
         *
         * Because different portion of the text may have different styles, they 
         * are actually added to the swf as separate chunks.
         */
        protected void addTextFrameToSwf() {
            TextRange tr = shape.TextFrame.TextRange;

            AddTextRange(tr);
        }

        protected void AddTextRange(TextRange tr)
        {
            // Each level uses 1-based indices and counts the characters consumed by addTextChunk;
            // a level ends when its count reaches its range's length. For a line "Hi you" with one
            // run per word, "Hi " returns 3 and "you" returns 3, so lLen reaches 6 and the line is
            // done.
            int length = tr.Length;
            int pCount = 0;
            int pStart = 1;
            while (pStart <= length)
            {
                TextRange trPara = tr.Paragraphs(pCount + 1, 1);
                int trParaLen = trPara.Length;

                // A paragraph of zero length ends the whole walk, so no later paragraph is
                // written. An empty line or word only ends its own loop.
                if (trParaLen == 0) return;

                StartParagraphWrapper(pCount + 1);
                int lStart = 1;
                int lLen = 0;
                while (lLen < trParaLen)
                {
                    TextRange trLine = trPara.Lines(lStart, 1);
                    int trLineLen = trLine.Length;
                    if (trLineLen == 0)
                        break;

                    int wStart = 1;
                    int wLen = 0;
                    while (wLen < trLineLen)
                    {
                        TextRange trWord = trLine.Words(wStart, 1);
                        int trWordLen = trWord.Length;
                        if (trWordLen == 0) break;

                        int rStart = 1;
                        int rLen = 0;
                        while (rLen < trWordLen)
                        {
                            TextRange trRun = trWord.Runs(rStart, 1);

                            // set the font to wingdings if it is symbol
                            String name = trRun.Text;
                            // For symbol fonts, each character below 61473 is shifted up by 61440
                            // into the Private Use Area, e.g. 0x41 becomes 0xF041. Replace changes
                            // every occurrence of that character in the run. The run's original
                            // text, saved in name, is written back at the end of each run pass.
                            if (FontTracker.getSymbolFonts().Contains(trRun.Font.Name))
                            {
                                // replace all semantic characters with corresponding semantic characters in Unicode PUA
                                for (int k = 1; k <= trRun.Length; k++)
                                {
                                    String ch = trRun.Characters(k, 1).Text;
                                    char chCode = ch[0];
                                    if (chCode < 61473)
                                    {
                                        trRun.Text = trRun.Text.Replace(chCode, (char)(chCode + 61440));
                                    }
                                }
                            }

                            int len = 0;

                            // For right-to-left paragraphs, the whole line, with vertical-tab line
                            // breaks removed, is passed instead of the run. If the call returns
                            // the full line length, the run and word loops both end at once.
                            if (trPara.ParagraphFormat.TextDirection == PpDirection.ppDirectionRightToLeft)
                            {
                                trLine.Text = trLine.Text.Replace("\v", "");
                                len = addTextChunk(shape, trLine, pCount + 1, lStart, wStart);
                            }
                            else
                                len = addTextChunk(shape, trRun, pCount + 1, lStart, wStart);

                            // All four counters grow by the same amount, because a character
                            // consumed here is consumed at every level.
                            rLen += len;
                            wLen += len;
                            lLen += len;
                            pStart += len;
                            trRun.Text = name;
                            rStart++;
                        }
                        SHOULD_ADD_BULLET = true;
                        wStart++;
                    }
                    lStart++;
                }
                EndWrapper();
                pCount++;
            }
        }

        /**
         * Insert a TextRange object to the current swf.
         * @see #addTextFrameToSwf()
         */
        protected virtual int addTextChunk(Shape shape, TextRange chunk, int parag, int line, int word) {
            // if the chunk has mixed mouse actions or no single font, treat each character individually.
            if (chunk.ParagraphFormat.TextDirection == PpDirection.ppDirectionLeftToRight &&
                (chunk.ActionSettings[PpMouseActivation.ppMouseClick].Action == PpActionType.ppActionMixed
                 || chunk.ActionSettings[PpMouseActivation.ppMouseOver].Action == PpActionType.ppActionMixed
                 || chunk.Font.Name.Length == 0))
            {
                // Each recursive call gets a one-character range and returns at least 1, so y
                // advances on every pass. The full chunk length is returned so callers move past
                // the whole chunk.
                var chunkLength = chunk.Length;
                var charStart = 1;
                var y = 0;

                while (y < chunkLength)
                {
                    var characterChunk = chunk.Characters(charStart, 1);
                    y = y + addTextChunk(shape, characterChunk, parag, line, word);
                    charStart = charStart + 1;
                }
                return chunkLength;
            }

            // A bullet is written only before the first word of a paragraph's first line, and only
            // while the flag is set, so later runs of that word do not repeat it.
            if (SHOULD_ADD_BULLET && chunk.ParagraphFormat.Bullet.Type != PpBulletType.ppBulletNone && line == 1 && word == 1)
            {
                // check if we have a bullet
                    addBullet(chunk, parag);
                SHOULD_ADD_BULLET = false;
            }

            // text
            writer.WriteStartElement("Text", "http://www.adobe.com/2006/mxml");
            logger.Info("Adding word " + word + " in line " + line + " of paragraph " + parag);
            int length = (int) chunk.Length;
            int j=1;
            int formattedTextLen = 0;
            // Left-to-right chunks are written run by run, with 1-based indices, until the run
            // lengths cover the chunk. Any other direction writes the whole chunk as one run in a
            // single pass.
            for (int i = 0; i < length; ) {
                TextRange curRun;
                if (chunk.ParagraphFormat.TextDirection != PpDirection.ppDirectionLeftToRight)
                    curRun = chunk;
                else
                    curRun = chunk.Runs(j++, 1);

                i += curRun.Length;
                formattedTextLen += curRun.Length;

                Ppt2SwfUtils.addTextRun(writer, curRun);
            }

            // An empty chunk still closes its Text element and reports 1 consumed character, so
            // the caller's counters keep advancing.
            if (formattedTextLen == 0) {
                logger.Info("No text retrieved - returning");
                writer.WriteEndElement();
                return 1;
            }

            // position
            WriteChunkPosition(chunk, parag, line);

            // Font sizes above 127 are scaled by size / 127; for example, 254 points gives scaleX
            // and scaleY of 2.
            if (chunk.Font.Size > 127) {
                float ratio = chunk.Font.Size / 127;
                writer.WriteAttributeString("scaleX", XmlConvert.ToString(ratio));
                writer.WriteAttributeString("scaleY", XmlConvert.ToString(ratio));
            }

            writer.WriteAttributeString("paddingTop", "0");

            // Leading defaults to the font size. With line spacing set in lines, it is the extra
            // fraction times the size, e.g. 1.5 lines at 20 points gives 10. With spacing in
            // points, that value is used directly, and a mixed setting keeps the default.
            float leading = chunk.Font.Size;
            switch (chunk.ParagraphFormat.LineRuleWithin) {
                case MsoTriState.msoTrue:
                    leading = (chunk.ParagraphFormat.SpaceWithin - 1) * chunk.Font.Size;
                    break;
                case MsoTriState.msoFalse:
                    leading = chunk.ParagraphFormat.SpaceWithin;
                    break;
            }
            writer.WriteAttributeString("leading", XmlConvert.ToString(leading));
            if (shape.Rotation != 0)
                writer.WriteAttributeString("rotation", XmlConvert.ToString(shape.Rotation));

            // Text ids are the shape id, an underscore and the next parCount, a counter shared
            // with bullet ids.
            writer.WriteAttributeString("id",
                    GetShapeId() + "_" + parCount++);
            writer.WriteAttributeString("condenseWhite", "false");
            writer.WriteAttributeString("selectable", "false");

            // write the hyperlink of mouse-activated text.
            HyperlinkUtils.writeLink(writer, shape, chunk);

            writer.WriteEndElement();

            return chunk.Length ;
        }


        private void WriteChunkPosition(TextRange chunk, int parag, int line)
        {
            double left;
            double top;
            double width;
            double height;
            // For positive rotation, the chunk's rotated corner coordinates are used. Left and top
            // come from the first corner, width is the distance from it to the second corner, and
            // height is the distance from the second corner to the third. Other rotations use the
            // unrotated bounds.
            if (shape.Rotation > 0) {
                float bl; // bottom left
                float bt;
                float br; // bottom right
                float bb;
                float tr;
                float tb;
                float tl;
                float _trashOut;
                chunk.RotatedBounds(out bl, out bt, out br, out bb, out tr, out tb, out tl, out _trashOut);
                left = bl;
                top = bt;
                width = Math.Sqrt((bb - bt)*(bb - bt) + (br - bl)*(br - bl));
                height = Math.Sqrt((tb - bb)*(tb - bb) + (tr - br)*(tr - br));
           } else {
                left = chunk.BoundLeft;
                top = chunk.BoundTop;
                width = chunk.BoundWidth;
                height = chunk.BoundHeight;
           }
            // Both sizes are padded by half the font size plus 16; for example, a 100-wide chunk
            // at 20 points becomes 126.
            writer.WriteAttributeString("width", XmlConvert.ToString(width + chunk.Font.Size / 2 + 16));
            writer.WriteAttributeString("height", XmlConvert.ToString(height + chunk.Font.Size / 2 + 16));

            // Text is shifted 2 points left, and down by any paragraph spacing that getTopOffset
            // returns.
            double textLeftPosition = -2;
            double textTopPosition = getTopOffset(chunk, parag, line);

            // A nonzero baseline offset moves the top by (0.30 - offset) times the font size. An
            // offset of 0.30 leaves it in place, and -0.25 at 20 points moves it 11 points down.
            if (chunk.Font.BaselineOffset != 0) {
                double dBaselineOffset = (double) chunk.Font.BaselineOffset - (double) 0.30;   
                textTopPosition -= dBaselineOffset * chunk.Font.Size;
            }

            // The shape-level offsetX and offsetY, the same ones given to the wrapper, are added
            // last.
            writer.WriteAttributeString("left", XmlConvert.ToString(left + textLeftPosition + offsetX));
            writer.WriteAttributeString("top", XmlConvert.ToString(top + textTopPosition + offsetY));
        }

        // to fix DLCNT-320 -- need to change positions if line spacing
        // is specified and is Multiple
        private double getTopOffset(TextRange chunk, int parag, int line) {
            // Space before is added only for the first line of a paragraph after the first, and
            // only when the host application reports version 12.0 or 14.0; otherwise the offset
            // stays 0. Spacing in lines becomes lines × size × 1.2, e.g. 0.5 lines at 20 points
            // gives 12. Spacing in points is used as it is.
            double newTop = 0;  // can be negative
            Microsoft.Office.Interop.PowerPoint.Application app = chunk.Application;
            if (app.Version=="12.0" || app.Version=="14.0") {
                if (line == 1 && parag > 1) {
		    // bug fix DLCORE-984, 994
                    if (chunk.ParagraphFormat.LineRuleBefore == Microsoft.Office.Core.MsoTriState.msoTrue)
                        newTop += chunk.ParagraphFormat.SpaceBefore * chunk.Font.Size * 1.2;
                    else
                        newTop += chunk.ParagraphFormat.SpaceBefore;
                }
            }
            return newTop;
        }

        protected void addBullet(TextRange tr, int parag) {
            TextRange firstRun = tr.Runs(1, 1);
            BulletFormat bFormat = firstRun.ParagraphFormat.Bullet;

            writer.WriteStartElement("Text", "http://www.adobe.com/2006/mxml");

            float blx, bly, brx, bry, trx, tryy, tlx, tly;
            tr.RotatedBounds(out blx, out bly, out brx, out bry, out trx, out tryy, out tlx, out tly);
            double left_pos = blx;
            double top_pos = bly;

            double chunkLeft = GetBulletX(tr, bFormat, left_pos);
            double chunkTop = GetBulletY(tr, bFormat, top_pos + getTopOffset(tr, parag, 1));

            // The bullet id shares parCount with the Text ids, so bullet and text suffixes never
            // coincide within the shape.
            writer.WriteAttributeString("id", "bullet_" + GetShapeId() + "_" + parCount++);
            //Fix condenseWhite
            writer.WriteAttributeString("condenseWhite", "false");
            writer.WriteAttributeString("selectable", "false");

            writer.WriteAttributeString("fontSize", XmlConvert.ToString(bFormat.Font.Size));
            int clr;
            // With UseTextColor set, the bullet takes the first run's text color; otherwise it
            // uses its own font color.
            if (bFormat.UseTextColor == Microsoft.Office.Core.MsoTriState.msoTrue) {
                clr = tr.Runs(1, 1).Font.Color.RGB;
            } else {
                clr = bFormat.Font.Color.RGB;
            }
            writer.WriteAttributeString("color", Ppt2SwfUtils.colorToString(clr));

            // set the character
            String len = "";
            // Arial is the font unless a branch replaces it. Numbered bullets use their own font
            // only when it is not a symbol font. Picture bullets keep Arial and show code point
            // 8226. Unnumbered bullets always use their own font.
            String tempFontName = "Arial";
            logger.Debug("BULLET TYPE : " + bFormat.Type);
            switch (bFormat.Type) {
                case PpBulletType.ppBulletNumbered:
                    if (!FontTracker.getSymbolFonts().Contains(bFormat.Font.Name))
                        tempFontName = bFormat.Font.Name;

                    len = BulletUtils.convertNumberFormat(bFormat.Style, bFormat.Number);

                    break;
                case PpBulletType.ppBulletPicture:
                    len += char.ConvertFromUtf32(8226);
                    break;
                case PpBulletType.ppBulletUnnumbered:
                    tempFontName = bFormat.Font.Name;
                    logger.Debug("TEMPFONTNAME : " + tempFontName);	
                    if (FontTracker.getSymbolFonts().Contains(bFormat.Font.Name))
                    {
                        // As with text runs, symbol-font characters below 61473 are shifted by
                        // 61440 into the Private Use Area. The shifted value is assigned to the
                        // bullet format's Character property before it is converted.
                        if (bFormat.Character < 61473)
                        {
                            bFormat.Character += 61440;
                        }
                        len += char.ConvertFromUtf32(bFormat.Character);
                    }
                    else
                        len += char.ConvertFromUtf32(bFormat.Character);
                    break;
            }

            // The bullet text is passed to getFontAlias along with the font name.
            String strFontName = FontTracker.getFontAlias(tempFontName, false, false, len);
            writer.WriteAttributeString("fontFamily", strFontName);

            writer.WriteAttributeString("left", XmlConvert.ToString(chunkLeft + offsetX));
            writer.WriteAttributeString("top", XmlConvert.ToString(chunkTop + offsetY));

            if (shape.Rotation != 0)
                writer.WriteAttributeString("rotation", XmlConvert.ToString(shape.Rotation));

            writer.WriteAttributeString("text", len);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The indent is the gap between the first-line and left margins of the paragraph's ruler
        /// level, at least half the bullet size, scaled by |cos| of the rotation. For example, with
        /// left 36, first 18, size 20 and no rotation, the indent is 18. With both margins 0, the
        /// indent is 10 and another 10 is subtracted, for 20 in all.
        /// </summary>
        protected virtual double GetBulletX(TextRange tr, BulletFormat bf, double chunkLeft) {

            // align with the text indent
            double xLeft = shape.TextFrame.Ruler.Levels[tr.IndentLevel].LeftMargin;
            if (xLeft < 0)
                xLeft = 0;
            double firstMargin = shape.TextFrame.Ruler.Levels[tr.IndentLevel].FirstMargin;

            double indent = Math.Max(Math.Abs(firstMargin - xLeft), bf.Font.Size / 2);

            double rotate = shape.Rotation * Math.PI / 180;
            indent *= Math.Abs(Math.Cos(rotate));

            double newLeft = chunkLeft - indent;

            // formatted text had no bullets (PowerPoint indents text by default!)
            // but we really have a bullet
            if (xLeft == 0)
                newLeft -= bf.Font.Size / 2;

            return newLeft;
        }
        /// <summary>
        /// The rotation is shifted by 90 degrees, so the amount added is the bullet size times
        /// cos(rotation + 90). That is about 0 with no rotation, the full size at 270 degrees and
        /// minus the size at 90 degrees.
        /// </summary>
        protected virtual double GetBulletY(TextRange tr, BulletFormat bf, double chunkTop) {
            double rotate = (shape.Rotation + 90) % 360;

            double alpha = Math.Cos(rotate * Math.PI / 180);

            double sizeFactor = bf.Font.Size * alpha;
            return chunkTop + sizeFactor;
        }
    }
}
