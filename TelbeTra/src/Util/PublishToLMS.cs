using System.Windows.Forms;
using log4net;

namespace TelbeTra.Util
{
    /// <summary>
    /// This is a very thin wrapper, introduced to minimize impact of changes to the original 
    /// BELMEVEL code. This class will contain new code to initiate presentation of the right UI for 
    /// exporting the player for LMS
    /// </summary>
    public class PublishToLMS
    {
        public PublishTo pt;

        public PublishToLMS()
        {
            this.pt = new PublishTo(PublishTo.PublishType.LMS);
        }
    }
}
