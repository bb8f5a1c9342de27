/*
 * Writes MXML for PowerPoint ascend/descend animations as a 50-unit vertical Move combined with a
 * Fade. An exit plays the move and fade-out in parallel, then within 1 ms moves the shape back and
 * restores its alpha. An entrance first shifts the shape by the opposite amount in 1 ms, then
 * moves it back while fading in. That sequence is wrapped in a Parallel with a
 * ContinuousVisibility element. Durations come from effect.Timing.Duration in seconds times 1000.
 */
using System;
using System.Xml;
using office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.effects{
    public class AscendEffect : FlashEffect{
        public AscendEffect(XmlWriter writer,PowerPoint.Slide slide,PowerPoint.Effect effect) : base(writer,slide,effect) {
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
            double distance = -50;
            // The && operators bind tighter than ||, so this reads (descend and not exit) or
            // (ascend and exit). Ascend entrance keeps -50: the instant Move shifts yBy 50 down
            // and the timed Move shifts -50 back up to the original place.
            if(effect.EffectType==PowerPoint.MsoAnimEffect.msoAnimEffectDescend && effect.Exit!=office.MsoTriState.msoTrue || effect.EffectType==PowerPoint.MsoAnimEffect.msoAnimEffectAscend && effect.Exit==office.MsoTriState.msoTrue) {
                distance=-1*distance;
            }
            if(effect.Exit==office.MsoTriState.msoTrue){
                // Target, id and AddAfterEffect all go on the Sequence while its start tag is
                // still open, before any child element is started.
                string shapeId=GetTargetId();

                writer.WriteStartElement("Sequence",mxmlns);
                writer.WriteAttributeString("target","{"+shapeId+"}");
                string id=shapeId+"_eff"+effect.Index;
                writer.WriteAttributeString("id",id);
                AddAfterEffect();
                writer.WriteStartElement("Parallel",mxmlns);
                writer.WriteAttributeString("effectStart",shapeId+".visible=true");
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000));
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("yBy",XmlConvert.ToString(distance));
                writer.WriteEndElement();
                writer.WriteStartElement("Fade",mxmlns);
                writer.WriteAttributeString("alphaFrom","1");
                writer.WriteAttributeString("alphaTo","0");
                writer.WriteEndElement();
                writer.WriteEndElement();	//parallel
                // After the parallel part, this 1 ms Move reverses the distance and the Fade
                // restores alpha. The shape therefore leaves the effect at its starting position
                // and opacity, tagged with visible=false.
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("effectStart",shapeId+".visible=false");
                writer.WriteAttributeString("duration","1");
                writer.WriteAttributeString("yBy",XmlConvert.ToString((-1*distance)));
                writer.WriteEndElement(); //move
                writer.WriteStartElement("Fade",mxmlns);
                writer.WriteAttributeString("duration","1");
                writer.WriteAttributeString("alphaTo","1");
                writer.WriteEndElement(); //fade;
                writer.WriteEndElement();	//sequence
                }
            else {
                // An entrance emits one more wrapping element than an exit, and the extra closing
                // call at the end of this branch matches that outer Parallel.
                string shapeId=GetTargetId();

                writer.WriteStartElement("Parallel",mxmlns);
                writer.WriteStartElement("ContinuousVisibility","coral.effects.*");
                writer.WriteAttributeString("target","{"+shapeId+"}");
                // ContinuousVisibility runs one millisecond shorter than the effect; e.g. a 0.5 s
                // effect gives 499.
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000-1));
                writer.WriteEndElement();
                writer.WriteStartElement("Sequence",mxmlns);
                writer.WriteAttributeString("target","{"+shapeId+"}");
                string id=shapeId+"_eff"+effect.Index;
                writer.WriteAttributeString("id",id);
                AddAfterEffect();
                // This runs first in the sequence: a 1 ms offset by the opposite of distance sets
                // up the start point that the timed Move returns from.
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("effectStart",shapeId+".visible=false");
                writer.WriteAttributeString("duration","1");
                writer.WriteAttributeString("yBy",XmlConvert.ToString((-1*distance)));
                writer.WriteEndElement();
                writer.WriteStartElement("Parallel",mxmlns);
                writer.WriteAttributeString("effectStart",shapeId+".visible=true");
                writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000));
                writer.WriteStartElement("Move",mxmlns);
                writer.WriteAttributeString("yBy",XmlConvert.ToString(distance));
                writer.WriteEndElement();
                writer.WriteStartElement("Fade",mxmlns);
                writer.WriteAttributeString("alphaFrom","0");
                writer.WriteAttributeString("alphaTo","1");
                writer.WriteEndElement();
                writer.WriteEndElement();	//parallel
                writer.WriteEndElement();	//sequence
                writer.WriteEndElement(); //parallel
                }
            }
        }
    }
