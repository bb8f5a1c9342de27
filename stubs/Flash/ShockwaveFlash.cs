// Stand-in for the Flash ActiveX control's COM interface (ShockwaveFlashObjects.ShockwaveFlash), as an embedded
// Flash object in a presentation exposes it through OLEFormat.Object.
namespace ShockwaveFlashObjects
{
    public interface ShockwaveFlash
    {
        string Movie { get; set; }
        int BackgroundColor { get; set; }
    }
}
