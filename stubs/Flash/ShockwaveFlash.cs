// Stand-in for the Flash Player control's COM interface (ShockwaveFlashObjects.ShockwaveFlash),
// reached by casting an embedded Flash object in a presentation.
namespace ShockwaveFlashObjects
{
    public interface ShockwaveFlash
    {
        string Movie { get; set; }
        int BackgroundColor { get; set; }
    }
}
