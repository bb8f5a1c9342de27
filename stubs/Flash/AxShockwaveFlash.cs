// Stand-in for the Flash Player ActiveX control's WinForms wrapper (AxShockwaveFlashObjects.AxShockwaveFlash).
// A plain Control, not an AxHost (Mono cannot show one). No movie plays: a caller makes the movie's
// ExternalInterface call with RaiseFlashCall, and answers the form's CallFunction through CallFunctionHandler.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public delegate void _IShockwaveFlashEvents_FlashCallEventHandler(object sender, _IShockwaveFlashEvents_FlashCallEvent e);

    public class _IShockwaveFlashEvents_FlashCallEvent
    {
        public string request;

        public _IShockwaveFlashEvents_FlashCallEvent(string request)
        {
            this.request = request;
        }
    }

    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        private string returnValue;

        public AxShockwaveFlash()
        {
        }

        public event _IShockwaveFlashEvents_FlashCallEventHandler FlashCall;

        public AxHost.State OcxState { get; set; }

        /// <summary>The movie last loaded (LoadMovie or Movie).</summary>
        public string Movie { get; set; }

        /// <summary>Answers CallFunction in the movie's place; without it CallFunction answers "".</summary>
        public Func<string, string> CallFunctionHandler { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void LoadMovie(int layer, string url)
        {
            Movie = url;
        }

        public string CallFunction(string request)
        {
            return CallFunctionHandler != null ? CallFunctionHandler(request) : "";
        }

        public void SetReturnValue(string value)
        {
            returnValue = value;
        }

        /// <summary>Does what the movie does on ExternalInterface.call: raises FlashCall and returns what the handler set.</summary>
        public string RaiseFlashCall(string requestXml)
        {
            returnValue = null;
            if (FlashCall != null)
                FlashCall(this, new _IShockwaveFlashEvents_FlashCallEvent(requestXml));
            return returnValue;
        }
    }
}
