/*
 * Holds one label for XML serialization, with Code, Description and Hide as attributes and the
 * text as element content. It converts to and from a Hashtable keyed labelCode, labelDescription,
 * hide and text.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace TelbeTra.Base
{
	[Serializable]
	public class Label
	{
		[XmlAttribute("Code")]
		public string LabelCode;
		[XmlAttribute("Description")]
		public string LabelDescription;
		[XmlAttribute]
		public bool Hide;
		[XmlText]
		public string Text;

		public Label()
		{

		}

		/// <summary>
		/// The table must hold a boolean under "hide"; a missing or non-boolean value makes the
		/// cast throw.
		/// </summary>
		public Label(Hashtable label)
		{
			LabelCode = (string)label["labelCode"];
			LabelDescription = (string)label["labelDescription"];
			Hide = (bool)label["hide"];
			Text = (string)label["text"];
		}

		public Hashtable ToHashtable()
		{
			Hashtable hash = new Hashtable();
			hash["labelCode"] = this.LabelCode;
			hash["labelDescription"] = this.LabelDescription;
			hash["hide"] = this.Hide;
			hash["text"] = this.Text;

			return hash;
		}
	}
}
