// Stand-in for Office core (Microsoft.Office.Core: ribbon interfaces, file dialog, gradient stops), Extensibility
// (IDTExtensibility2) and stdole (IPictureDisp): the types the code uses. Command bars are in CommandBars.cs.
using System;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface FileDialog
    {
        string Title { get; set; }
        string InitialFileName { get; set; }
        int Show();
        void Execute();
    }

    public interface GradientStop
    {
        Microsoft.Office.Interop.PowerPoint.ColorFormat Color { get; }
        float Position { get; set; }
        float Transparency { get; set; }
    }

    public interface GradientStops : System.Collections.IEnumerable
    {
        int Count { get; }
        GradientStop this[int Index] { get; }
        void Insert(int RGB, float Position, float Transparency = 0f, int Index = -1);
        void Delete(int Index = -1);
    }
}

namespace Extensibility
{
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}

namespace stdole
{
    /// <summary>
    /// Empty here, unlike stdole's IPictureDisp, which exposes the picture's handle, size and type.
    /// </summary>
    public interface IPictureDisp
    {
    }
}
