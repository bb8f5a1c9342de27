/*
 * Writes MXML for PowerPoint fly in/out animations as Move effects whose offsets carry the shape
 * just past a slide edge. The direction chooses a horizontal and/or vertical offset, built from
 * the shape's position, the shape's size and the slide size. An exit plays a timed move by the
 * negated offset, then a 1 ms move back. An entrance does a 1 ms move by the negated offset and
 * then a timed move by the offset, inside a Parallel with ContinuousVisibility.
 */
using System;
using System.Xml;
using ppt2swf.utils;
using office=Microsoft.Office.Core;
using PowerPoint=Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.effects {
    public class FlyEffect : FlashEffect {
        public FlyEffect(XmlWriter writer, PowerPoint.Slide slide, PowerPoint.Effect effect) : base(writer, slide, effect) {
        }

        private void addCoordinates(float xFrom, float xTo, float yFrom, float yTo, int xBy, int yBy) {
            writer.WriteAttributeString("xFrom", Convert.ToString(xFrom));
            writer.WriteAttributeString("xTo", Convert.ToString(xTo));
            writer.WriteAttributeString("yFrom", Convert.ToString(yFrom));
            writer.WriteAttributeString("yTo", Convert.ToString(yTo));
            writer.WriteAttributeString("xBy", Convert.ToString(xBy));
            writer.WriteAttributeString("yBy", Convert.ToString(yBy));
            }
        public override	  void addBaseEffect() {
            double slideWidth=effect.Application.ActivePresentation.PageSetup.SlideWidth;
            double slideHeight=effect.Application.ActivePresentation.PageSetup.SlideHeight;	
            //shape-related coordinates
            Point shapePosition=Ppt2SwfUtils.GetPosition(shape);
            // Example: slide 720x540 and a 50x30 shape at (100,200) give yOutTop -340, yOutBottom
            // 230, xOutLeft 150 and xOutRight -620. Negating xOutLeft puts the shape at x -50,
            // with its right edge on the left slide edge. Negating xOutRight puts it at 720, and
            // negating yOutTop puts it at 540, on the right and bottom edges.
            double yOutTop=shapePosition.y-slideHeight;
            double yOutBottom=shapePosition.y+shape.Height;
            double xOutLeft=shapePosition.x+shape.Width;
            double xOutRight=shapePosition.x-slideWidth;
            double distanceX=0,distanceY=0;

            // Only one direction branch runs. Down, and any direction not listed, falls to the
            // final else and uses only yOutTop.
            if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionLeft) {
                distanceX=xOutLeft;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionRight) {
                distanceX=xOutRight;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionUp) {
                distanceY=yOutBottom;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionUpLeft) {
                distanceX=xOutLeft;distanceY=yOutBottom;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionUpRight) {
                distanceX=xOutRight;distanceY=yOutBottom;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionDownRight) {
                distanceX=xOutRight;
                distanceY=yOutTop;
                }
            else if(effect.EffectParameters.Direction==PowerPoint.MsoAnimDirection.msoAnimDirectionDownLeft) {
                distanceX=xOutLeft;
                distanceY=yOutTop;
                }
            else {distanceY=yOutTop;}

            if(effect.Exit==office.MsoTriState.msoTrue){
                // Unlike the entrance branch, the target, id and AddAfterEffect go on the first
                // Move rather than on the Sequence.
                writer.WriteStartElement("Sequence",mxmlns);
                writer.WriteStartElement("Move",mxmlns);
                string shapeId=GetTargetId();
                writer.WriteAttributeString("target","{"+shapeId+"}");
                string id=shapeId+"_eff"+effect.Index;
                writer.WriteAttributeString("id",id);

                // The timed move by the negated offset ends off-slide; e.g. with Left, xBy -150
                // leaves the shape at x -50. The second Move then restores x 100 in 1 ms.
                writer.WriteAttributeString("xBy",XmlConvert.ToString((-1)*distanceX));
                writer.WriteAttributeString("yBy",XmlConvert.ToString((-1)*distanceY));
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000));
                AddAfterEffect();
                writer.WriteEndElement();	//move1
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("target","{"+shapeId+"}");
                writer.WriteAttributeString("xBy",XmlConvert.ToString(distanceX));
                writer.WriteAttributeString("yBy",XmlConvert.ToString(distanceY));
                writer.WriteAttributeString("duration","1");
                writer.WriteEndElement(); //move2
                writer.WriteEndElement();	//sequence
                }
            else {
                string shapeId=GetTargetId();

                writer.WriteStartElement("Parallel",mxmlns);
                writer.WriteStartElement("ContinuousVisibility","coral.effects.*");
                writer.WriteAttributeString("target","{"+shapeId+"}");
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000-1));
                writer.WriteEndElement();
                writer.WriteStartElement("Sequence",mxmlns);
                writer.WriteAttributeString("target","{"+shapeId+"}");
                string id=shapeId+"_eff"+effect.Index;
                writer.WriteAttributeString("id",id);
                AddAfterEffect();
                // The shape is first placed off-slide in 1 ms. The timed Move that follows,
                // started with visible=true, brings it back by exactly the same offset, so it ends
                // where PowerPoint had it.
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("duration","1");
                writer.WriteAttributeString("xBy",XmlConvert.ToString((-1)*distanceX));
                writer.WriteAttributeString("yBy",XmlConvert.ToString((-1)*distanceY));
                writer.WriteEndElement(); //move
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("effectStart",shapeId+".visible=true");
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000));
                writer.WriteAttributeString("xBy",XmlConvert.ToString(distanceX));
                writer.WriteAttributeString("yBy",XmlConvert.ToString(distanceY));
                writer.WriteEndElement(); //move
                writer.WriteEndElement();	//sequence
                writer.WriteEndElement(); //parallel
                }
            }
        }
    }
