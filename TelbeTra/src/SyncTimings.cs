using TelbeTra.Base;

namespace TelbeTra
{
	/// <summary>
	/// A form to click a slide's timings along with its narration.
	/// </summary>
	public class SyncTimings : BaseNarrationForm {
		private const int SYNC_TIMINGS_MODE = 2;
		public SyncTimings() : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER) {}
		public SyncTimings(string PPTFILEPATH, string PPTFILENAME, string PPTJUPFILEFOLDER) : base(PPTFILEPATH, PPTFILENAME, PPTJUPFILEFOLDER, SYNC_TIMINGS_MODE) {}
	}
}
