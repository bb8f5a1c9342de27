using TelbeTra.Base;

namespace TelbeTra
{
    /// <summary>
    /// The Template form on a copy of the player Globals.TEMPLATEID names: the copy gets a new id
    /// and a free name, and Save writes it as a new player.
    /// </summary>
    public class CloneExistingPlayer : TemplateForm
    {
        public CloneExistingPlayer() : base(Globals.TEMPLATEID, true)
        {
        }
    }
}
