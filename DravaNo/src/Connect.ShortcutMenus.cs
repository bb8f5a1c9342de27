/*
 * Translates toolbar position names to Office command bar positions and back, and resets the
 * add-in's three shortcut menus for the current mode. ResetShortcutMenus looks up the built-in
 * "Frames", "Thumbnails" and "Shapes" command bars. For each one it hands the matching popup and
 * its nine button fields to the overload by reference. The overload then shows or hides buttons 3
 * through 8 according to _bIsRibbonStandard, so that flag must already hold the current mode when
 * the reset runs.
 */
using System.Resources;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using log4net;
using log4net.Appender;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
namespace DravaNo {
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility {

        /// <summary>
        /// Matching is exact and case-sensitive, so "top" or "Menubar" fall to the default, and a
        /// null string also reaches default, giving a floating bar.
        /// </summary>
        private MsoBarPosition GetPositionFromString(string position) {
            switch (position) {
                case "Floating": return MsoBarPosition.msoBarFloating;
                case "Bottom": return MsoBarPosition.msoBarBottom;
                case "Left": return MsoBarPosition.msoBarLeft;
                case "Menu Bar": return MsoBarPosition.msoBarMenuBar;
                case "Popup": return MsoBarPosition.msoBarPopup;
                case "Right": return MsoBarPosition.msoBarRight;
                case "Top": return MsoBarPosition.msoBarTop;
                default: return MsoBarPosition.msoBarFloating;
            }
        }
        /// <summary>
        /// Any position not listed comes back as "Floating", so a round trip through this method
        /// and GetPositionFromString turns an unlisted position into a floating bar.
        /// </summary>
        private string GetStringFromPosition(MsoBarPosition position) {
            switch (position) {
                case MsoBarPosition.msoBarFloating: return "Floating";
                case MsoBarPosition.msoBarBottom: return "Bottom";
                case MsoBarPosition.msoBarLeft: return "Left";
                case MsoBarPosition.msoBarMenuBar: return "Menu Bar";
                case MsoBarPosition.msoBarPopup: return "Popup";
                case MsoBarPosition.msoBarRight: return "Right";
                case MsoBarPosition.msoBarTop: return "Top";
                default: return "Floating";
            }
        }
        /// <summary>
        /// The same visibility rule is applied to each of the three shortcut menus in turn; the
        /// button fields must already hold created controls, or setting Visible fails with a null
        /// reference.
        /// </summary>
        private void ResetShortcutMenus()
        {
            #region reset Frames
            CommandBar commbarFrames = _applicationObject.CommandBars["Frames"];
            ResetShortcutMenus(ref _commbarBelmevelFramesMenu, commbarFrames,
                ref _commbutton0FramesMenu, ref _commbutton1FramesMenu, ref _commbutton2FramesMenu, ref _commbutton3FramesMenu, ref _commbutton4FramesMenu,
                ref _commbutton5FramesMenu, ref _commbutton6FramesMenu, ref _commbutton7FramesMenu, ref _commbutton8FramesMenu);
            #endregion
            #region reset Thumbnails
            CommandBar commbarThumbnails = _applicationObject.CommandBars["Thumbnails"];
            ResetShortcutMenus(ref _commbarBelmevelThumbnailsMenu, commbarThumbnails,
                ref _commbutton0ThumbnailsMenu, ref _commbutton1ThumbnailsMenu, ref _commbutton2ThumbnailsMenu, ref _commbutton3ThumbnailsMenu, ref _commbutton4ThumbnailsMenu,
                ref _commbutton5ThumbnailsMenu, ref _commbutton6ThumbnailsMenu, ref _commbutton7ThumbnailsMenu, ref _commbutton8ThumbnailsMenu);
            #endregion
            #region reset Shapes
            CommandBar commbarShapes = _applicationObject.CommandBars["Shapes"];
            ResetShortcutMenus(ref _commbarBelmevelShapesMenu, commbarShapes,
                ref _commbutton0ShapesMenu, ref _commbutton1ShapesMenu, ref _commbutton2ShapesMenu, ref _commbutton3ShapesMenu, ref _commbutton4ShapesMenu,
                ref _commbutton5ShapesMenu, ref _commbutton6ShapesMenu, ref _commbutton7ShapesMenu, ref _commbutton8ShapesMenu);
            #endregion
        }
        /// <summary>
        /// Only buttons 3 to 8 are changed here; buttons 0 to 2 keep whatever visibility they
        /// already had in both modes.
        /// </summary>
        private void ResetShortcutMenus(ref CommandBarPopup belmevelmenu, CommandBar commandbar, 
            ref CommandBarButton button, ref CommandBarButton button1, ref CommandBarButton button2, ref CommandBarButton button3, ref CommandBarButton button4,
            ref CommandBarButton button5, ref CommandBarButton button6, ref CommandBarButton button7, ref CommandBarButton button8) {

            // With the standard-mode flag set, six buttons are hidden; otherwise all six are made
            // visible again, so calling this after every mode switch keeps the menus in step.
            if (_bIsRibbonStandard) {
                button3.Visible = false;
                button4.Visible = false;
                button5.Visible = false;
                button6.Visible = false;
                button7.Visible = false;
                button8.Visible = false;
            } else {
                button3.Visible = true;
                button4.Visible = true;
                button5.Visible = true;
                button6.Visible = true;
                button7.Visible = true;
                button8.Visible = true;
            }


		}
    }
}
