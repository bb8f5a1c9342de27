using TelbeTra.Base;

namespace TelbeTra
{
	/// <summary>
	/// A form to import a narration file (wav or mp3) for a slide.
	/// </summary>
	public class ImportNarration : BaseNarrationForm {
		private const int IMPORT_NARRATION_MODE = 1;
		public ImportNarration() : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER) {}
		public ImportNarration(string PPTFILEPATH, string PPTFILENAME, string PPTJUPFILEFOLDER) : base(PPTFILEPATH, PPTFILENAME, PPTJUPFILEFOLDER, IMPORT_NARRATION_MODE) {}
	}
}
