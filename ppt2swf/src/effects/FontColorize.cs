/*
 * Writes a FontColorizer element that animates the target's font to a new colour. It takes the
 * effect's second colour from its RGB value or, failing that, from the master colour scheme. If
 * neither source yields a colour, nothing is written.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;


namespace ppt2swf.effects
{
	/// <summary>
	/// Handles FontColor animation effect.
	/// Uses a separate Flex component, FontColorizer, to produce it.
	/// </summary>
	internal class FontColorize : FlashEffect
	{
		public FontColorize(XmlWriter writer, Microsoft.Office.Interop.PowerPoint.Slide slide, Microsoft.Office.Interop.PowerPoint.Effect effect) : base(writer, slide, effect) {}

		public override void addBaseEffect()
		{
			int rgb = 0;
			try
			{
				rgb = effect.EffectParameters.Color2.RGB;
			}
			catch (Exception)
			{
				// Reached only when the RGB read throws; the same colour's scheme index is then
				// looked up in the slide master.
				try
				{
					// Try looking into the color scheme
					rgb = effect.Application.ActivePresentation.SlideMaster.ColorScheme.get_Colors(effect.EffectParameters.Color2.SchemeColor).RGB;
				}
				catch (Exception se)
				{
					logger.Warn("Caught error retrieving font color " + se.StackTrace);
					// Don't bother animating
					return;
				}
			}

			bool transition = true;
			// transition stays true only if reading the first behavior's SetEffect throws. A
			// successful read clears it, whatever the value read.
			try
			{
				// All the effects seem to be set AFTER the end color
				SetEffect setIt = effect.Behaviors[1].SetEffect;
				transition = false;
			}
			catch (Exception e)
			{
				//only for debug
				logger.Debug("Failed to get setting " + e.StackTrace);
			}

			// build effect string
			writer.WriteStartElement("FontColorizer", "coral.effects.*");
			string id = this.GetTargetId();
			writer.WriteAttributeString("target", "{" + id + "}");

			string time = XmlConvert.ToString(effect.Timing.Duration * 1000);
			// An infinite duration formats as "INF" and is written as -1.
			if (time == "INF")
				time = "-1";

			if (effect.Timing.AutoReverse == Microsoft.Office.Core.MsoTriState.msoTrue)
			{
				writer.WriteAttributeString("autoReverse", "true");
			}

			writer.WriteAttributeString("duration", time);

			writer.WriteAttributeString("transition", transition ? "true" : "false");
			writer.WriteAttributeString("newColor", Ppt2SwfUtils.colorToString(rgb));

			// write the after effect
			AddAfterEffect();

			// The after effect is written before this closing tag, so it nests inside
			// FontColorizer.
			writer.WriteEndElement();
		}
	}
}
