using System.Windows.Forms;
using log4net;

namespace TelbeTra.Util
{
    /// <summary>
    /// The web twin of PublishToLMS: publishes the presentation for the web with the saved
    /// publish settings, without showing the publish wizard.
    /// </summary>
    public class PublishToWeb
    {
        public PublishTo pt;

        public PublishToWeb()
        {
            this.pt = new PublishTo(PublishTo.PublishType.Web);
        }
    }
}
