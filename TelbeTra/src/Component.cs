/*
 * One group of player labels (a child of a player's labels element, such as Quiz) for XML
 * serialization, with Code and Description as attributes and its labels as Label elements. It
 * converts to and from the Hashtable the Template movie edits, keyed componentCode,
 * componentDescription and labels (a list of label hashtables).
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using TelbeTra.Base;

namespace TelbeTra
{
	[Serializable]
	public class Component
	{
		[XmlAttribute("Code")]
		public string ComponentCode;
		[XmlAttribute("Description")]
		public string ComponentDescription;
		[XmlElement("Label")]
		public Label[] Labels;

		public Component()
		{

		}

		/// <summary>
		/// The table must hold a list of label tables under "labels".
		/// </summary>
		public Component(Hashtable component)
		{
			ComponentCode = (string)component["componentCode"];
			ComponentDescription = (string)component["componentDescription"];
			ArrayList labels = (ArrayList)component["labels"];
			Labels = new Label[labels.Count];
			for (int i = 0; i < labels.Count; i++)
			{
				Labels[i] = new Label((Hashtable)labels[i]);
			}
		}

		public Hashtable ToHashtable()
		{
			Hashtable hash = new Hashtable();
			hash["componentCode"] = this.ComponentCode;
			hash["componentDescription"] = this.ComponentDescription;
			ArrayList labels = new ArrayList();
			if (this.Labels != null)
			{
				foreach (Label label in this.Labels)
				{
					labels.Add(label.ToHashtable());
				}
			}
			hash["labels"] = labels;

			return hash;
		}
	}
}
