/*
 * Emits a single MotionPath element for a PowerPoint motion-path animation. It carries the
 * MotionEffect's path string in upper case and the duration converted from seconds to
 * milliseconds. scaleX and scaleY are bound to the width and height of mainCanvas.
 */
using System;
using System.Xml;
using ppt2swf.utils;
using office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.effects{
    public class MotionPathEffect : FlashEffect{
        protected PowerPoint.MotionEffect motionEffect;
        /// <summary>
        /// The MotionEffect is stored separately from the base Effect because addBaseEffect reads
        /// its Path.
        /// </summary>
        public MotionPathEffect(XmlWriter writer,PowerPoint.Slide slide,PowerPoint.Effect effect,PowerPoint.MotionEffect motionEffect): base(writer,slide,effect){
            this.motionEffect=motionEffect;
            }
        public override void addBaseEffect() {
            writer.WriteStartElement("MotionPath","coral.effects.*");
            string shapeId=GetTargetId();
            writer.WriteAttributeString("target","{"+shapeId+"}");
            writer.WriteAttributeString("effectStart",shapeId+".visible=true");
            writer.WriteAttributeString("motionPath",motionEffect.Path.ToUpper());
            writer.WriteAttributeString("duration",XmlConvert.ToString(effect.Timing.Duration*1000));
            writer.WriteAttributeString("scaleX","{mainCanvas.width}");
            writer.WriteAttributeString("scaleY","{mainCanvas.height}");
            writer.WriteEndElement();
            }
        }
    }
