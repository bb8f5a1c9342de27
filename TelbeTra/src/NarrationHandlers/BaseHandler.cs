/*
 * Base for the narration handlers: each subclass stores the external call, label loader and
 * presentation, then Process answers that call by function name.
 */
using Flash.External;
using TelbeTra.Base;

using Microsoft.Office.Interop.PowerPoint;

namespace TelbeTra.NarrationHandlers {
	internal abstract class BaseHandler {
		#region Member Variables
		
		protected const string SCREEN_NAME = "narration";
		
		protected ExternalInterfaceCallEventArgs e;
		protected LangResourceLoader LangLoader;
		protected Presentation pPresentation;
		
		#endregion

		#region Abstract Methods
		
		public abstract object Process();
		
		#endregion
	}
}
