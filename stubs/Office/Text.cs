// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): text frames and text ranges
// (paragraphs, runs, lines, words, characters), fonts, paragraph and bullet formats, rulers.
using System;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface TextFrame
    {
        object Parent { get; }
        MsoTriState HasText { get; }
        MsoTextOrientation Orientation { get; set; }
        TextRange TextRange { get; }
        Ruler Ruler { get; }
        void DeleteText();
    }

    public interface TextRange : IEnumerable
    {
        Application Application { get; }
        object Parent { get; }
        string Text { get; set; }
        int Start { get; }
        int Length { get; }
        int Count { get; }
        int IndentLevel { get; set; }
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        ActionSettings ActionSettings { get; }
        float BoundLeft { get; }
        float BoundTop { get; }
        float BoundWidth { get; }
        float BoundHeight { get; }
        TextRange Paragraphs(int Start = -1, int Length = -1);
        TextRange Sentences(int Start = -1, int Length = -1);
        TextRange Words(int Start = -1, int Length = -1);
        TextRange Characters(int Start = -1, int Length = -1);
        TextRange Lines(int Start = -1, int Length = -1);
        TextRange Runs(int Start = -1, int Length = -1);
        TextRange InsertAfter(string NewText = "");
        TextRange InsertBefore(string NewText = "");
        TextRange InsertDateTime(PpDateTimeFormat DateTimeFormat, MsoTriState InsertAsField = MsoTriState.msoFalse);
        void RotatedBounds(out float X1, out float Y1, out float X2, out float Y2, out float X3, out float Y3, out float x4, out float y4);
        void Delete();
    }

    public interface Font
    {
        string Name { get; set; }
        string NameAscii { get; set; }
        string NameComplexScript { get; set; }
        float Size { get; set; }
        MsoTriState Bold { get; set; }
        MsoTriState Italic { get; set; }
        MsoTriState Underline { get; set; }
        MsoTriState Subscript { get; set; }
        MsoTriState Superscript { get; set; }
        float BaselineOffset { get; set; }
        ColorFormat Color { get; }
    }

    public interface ParagraphFormat
    {
        PpParagraphAlignment Alignment { get; set; }
        BulletFormat Bullet { get; }
        MsoTriState LineRuleBefore { get; set; }
        MsoTriState LineRuleWithin { get; set; }
        float SpaceBefore { get; set; }
        float SpaceWithin { get; set; }
        PpDirection TextDirection { get; set; }
    }

    public interface BulletFormat
    {
        PpBulletType Type { get; set; }
        PpNumberedBulletStyle Style { get; set; }
        int Character { get; set; }
        int Number { get; }
        MsoTriState UseTextColor { get; set; }
        Font Font { get; }
    }

    public interface Ruler
    {
        RulerLevels Levels { get; }
    }

    public interface RulerLevels
    {
        int Count { get; }
        RulerLevel this[int Index] { get; }
    }

    public interface RulerLevel
    {
        float FirstMargin { get; set; }
        float LeftMargin { get; set; }
    }
}
