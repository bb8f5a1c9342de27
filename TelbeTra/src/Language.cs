/*
 * One language of the installed languages file (<Install Path>language\languages.xml), for XML
 * serialization of its Language elements: Code, Description, ResourceFile (the interface texts)
 * and PlayerResourceFile (the player texts). Custom marks a player whose labels were edited. It
 * converts to and from a Hashtable keyed code, description, resourceFile, playerResourceFile and
 * custom.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using TelbeTra.Base;
using TelbeTra.Exceptions;
using TelbeTra.Util;

namespace TelbeTra
{
	[Serializable]
	public class Language
	{
		public string Code;
		public string Description;
		public string ResourceFile;
		public string PlayerResourceFile;
		[XmlIgnore]
		public bool Custom;

		public Language()
		{

		}

		/// <summary>
		/// Reads the Language element of the given code from the installed languages file, and
		/// throws MissingLanguageException when the file has none.
		/// </summary>
		public Language(string code)
		{
			XmlDocument languageFile = new XmlDocument();
			languageFile.Load(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar + Constants.LANGUAGES_FILENAME);
			XmlNode languageNode = languageFile.SelectSingleNode("//Language[Code='" + code + "']");
			if (languageNode == null)
			{
				throw new MissingLanguageException(code);
			}

			Language language = (Language)new XmlSerializer(typeof(Language)).Deserialize(languageNode.CreateNavigator().ReadSubtree());
			Code = language.Code;
			Description = language.Description;
			ResourceFile = language.ResourceFile;
			PlayerResourceFile = language.PlayerResourceFile;
		}

		/// <summary>
		/// The table must hold a boolean under "custom"; a missing or non-boolean value makes the
		/// cast throw.
		/// </summary>
		public Language(Hashtable language)
		{
			Code = (string)language["code"];
			Description = (string)language["description"];
			ResourceFile = (string)language["resourceFile"];
			PlayerResourceFile = (string)language["playerResourceFile"];
			Custom = (bool)language["custom"];
		}

		public Hashtable ToHashtable()
		{
			Hashtable hash = new Hashtable();
			hash["code"] = this.Code;
			hash["description"] = this.Description;
			hash["resourceFile"] = this.ResourceFile;
			hash["playerResourceFile"] = this.PlayerResourceFile;
			hash["custom"] = this.Custom;

			return hash;
		}
	}
}
