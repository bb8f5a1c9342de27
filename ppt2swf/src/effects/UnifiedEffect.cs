using System;
using System.Xml;
using ppt2swf.utils;
using log4net;
using Microsoft.Office.Interop.PowerPoint;
using System.Text;

/*
 * We now only deal with visible, x and y
 */

namespace ppt2swf.effects {
	/*
	 *   This class handles unified effects including floatin.
	 */
	class UnifiedEffect:FlashEffect {

		public UnifiedEffect(XmlWriter writer, Slide slide, Effect effect): base(writer, slide, effect){}
	
		/// <summary>
		/// Handles a unified effect. The effect object can contain multiple
		/// behaviours that need to be handled. Within this method the handling
		/// of the delegation is done.
		/// </summary>
		public override void addBaseEffect() {
			GetTargetId();
			writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");
			AddAfterEffect();
			foreach (AnimationBehavior beh in effect.Behaviors) {
				HandleSetEffect(beh);
				HandlePropertyEffect(beh);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Handles effects that set a property, at the moment only visible.
		/// </summary>
		/// <param name="beh">The animation behaviour </param>
		private void HandleSetEffect(AnimationBehavior beh) {
			SetEffect setEffect = null;
			try {
				setEffect = beh.SetEffect;
			} catch (Exception) {return;}
			string name = null;
			string value = null;
			if (setEffect.Property == MsoAnimProperty.msoAnimVisibility) {
				name = "visible";
				value = setEffect.To.ToString() == "1" ? "true": "false";
			} else {
				return;
			}

			writer.WriteStartElement("SetPropertyAction", "http://www.adobe.com/2006/mxml");
			writer.WriteAttributeString("target", "{" + GetTargetId() + "}");
			writer.WriteAttributeString("name", name);
			writer.WriteAttributeString("value", value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Handles the point based effects.
		/// </summary>
		/// <param name="beh">The animation behaviour </param>
		private void HandlePropertyEffect(AnimationBehavior beh) {
			PropertyEffect pe = null;
			try {
				pe = beh.PropertyEffect;
			} catch (Exception) {return;}
			string name = null;
			if (pe.Property == MsoAnimProperty.msoAnimX) {
				name = ("x");
			} else if (pe.Property == MsoAnimProperty.msoAnimY) {
				name = ("y");
			} else {
				return;
			}
			
			writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");
			if (beh.Timing.TriggerDelayTime > 0) {
				writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
				writer.WriteAttributeString("duration", XmlConvert.ToString((beh.Timing.TriggerDelayTime * 1000)));
				writer.WriteEndElement();
			}
			double lastTime = 0;
			AnimationPoint lastAp = null;
			foreach (AnimationPoint ap in pe.Points) {
				double duration = beh.Timing.Duration * (ap.Time - lastTime);
				if (duration == 0) {
                    writer.WriteStartElement("SetPropertyAction", "http://www.adobe.com/2006/mxml");
                    writer.WriteAttributeString("target", "{"+GetTargetId()+"}");
                    writer.WriteAttributeString("name", name);
                    writer.WriteAttributeString("value", "{"+GetValue(ap.Value, name)+"}");
                    writer.WriteEndElement();
				}
				// both values need to exist and they need to be different
				else if (lastAp != null && !object.Equals(lastAp.Value, ap.Value)) {
					string startValue = GetValue(lastAp.Value, name);
                    string endValue = GetValue(ap.Value, name);
					writer.WriteStartElement("AnimateProperty", "http://www.adobe.com/2006/mxml");
					writer.WriteAttributeString("property", name);
					writer.WriteAttributeString("fromValue", "{"+startValue+"}");
					writer.WriteAttributeString("toValue", "{"+endValue+"}");
					// replace the #param with their equivalents and also add the correct function
					if (lastAp.Formula != null && (lastAp.Formula).ToString().Length > 0) {
						StringBuilder sb = new StringBuilder();
						sb.Append("{");
						sb.Append("function(t:Number, b:Number, c:Number, d:Number):Number {");
						string s = lastAp.Formula;
						// Convert ppt formul to valid flex param
						s = GetValue(s, name);
						sb.Append("return " + s + ";");
						sb.Append("}");
						sb.Append("}");
						writer.WriteAttributeString("easingFunction", sb.ToString());
					}
	                writer.WriteAttributeString("target", "{"+GetTargetId()+"}");
					writer.WriteAttributeString("duration", XmlConvert.ToString((duration*1000)));
					writer.WriteEndElement();
				}
				lastTime = ap.Time;
				lastAp = ap;
			}
			writer.WriteEndElement();
		}
		
		/*
		* Method that bridges ppt and flex.
		* inserting conversion codes between ppt and flex.
		*/
		string GetValue(object p, string propName) {
			string value = p.ToString();
			if (propName == "x" || propName == "y") {
				// If the path part doesn't include # then we need multiple it by target.width, next to it
				StringBuilder valueBuilder = new StringBuilder();
				for (int i=0; i<value.Length;) {
					StringBuilder pathPart = new StringBuilder();
					char c = value[i];
					// Extract the path part until we hit a + or a - sign
					while (i < value.Length && (c != '+' && c != '-')) {
						pathPart.Append(c);
						i++;
						if (i < value.Length) {
							c = value[i];
						}
					}
					// If the path part doesn't include a # sign then we need multiple it by target.width
					if (pathPart.Length > 0 && pathPart.ToString().IndexOf("#") < 0) {
						valueBuilder.Append("(");
						valueBuilder.Append(pathPart.ToString());
						if (propName == "x") {
							valueBuilder.Append("*");
							valueBuilder.Append(GetTargetId()+".width");
						} else if (propName == "y") {
							valueBuilder.Append("*");
							valueBuilder.Append(GetTargetId()+".height");
						}
						valueBuilder.Append(")");
					} else {
						valueBuilder.Append(pathPart.ToString());
					}
					// if we aren't at the end of the path then add the + or - we've stripped
					if (i < value.Length) {
						valueBuilder.Append(c);
						i++;
					}
				}
				value = valueBuilder.ToString();
			}



			// height of the target object
			value=value.Replace("#ppt_h", GetTargetId()+".height");
			// width of the target object
			value=value.Replace("#ppt_w", GetTargetId()+".width");

			value=value.Replace("#ppt_x", GetTargetId()+".x");
			value=value.Replace("#ppt_y", GetTargetId()+".y");
	
			// sine function
			value=value.Replace("sin", "Math.sin");
	
			// PI
			value=value.Replace("pi", "Math.PI");
	
			// $ is a relative placeholder, which means time (t) against duration (d)
			value=value.Replace("$", "(t/d)");
			return value;
		}
	}
}
