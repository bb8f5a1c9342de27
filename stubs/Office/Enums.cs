// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint), Office core (Microsoft.Office.Core)
// and Extensibility: the enumerations the code uses, with the numbers of the Office type libraries where the code
// depends on them (MsoTriState, MsoAnimEffect, MsoShapeType).

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum MsoAnimAfterEffect { msoAnimAfterEffectMixed = -1, msoAnimAfterEffectNone = 0, msoAnimAfterEffectDim = 1, msoAnimAfterEffectHide = 2, msoAnimAfterEffectHideOnNextClick = 3 }
    public enum MsoAnimDirection
    {
        msoAnimDirectionNone = 0, msoAnimDirectionUp = 1, msoAnimDirectionRight = 2, msoAnimDirectionDown = 3, msoAnimDirectionLeft = 4,
        msoAnimDirectionOrdinalMask = 5, msoAnimDirectionUpLeft = 6, msoAnimDirectionUpRight = 7, msoAnimDirectionDownRight = 8, msoAnimDirectionDownLeft = 9
    }
    /// <summary>
    /// Stops at the circle path; Office's MsoAnimEffect goes on with many more motion-path and
    /// other effects, which cast to this type only as bare numbers.
    /// </summary>
    public enum MsoAnimEffect
    {
        msoAnimEffectCustom = 0, msoAnimEffectAppear = 1, msoAnimEffectFly = 2, msoAnimEffectBlinds = 3, msoAnimEffectBox = 4,
        msoAnimEffectCheckerboard = 5, msoAnimEffectCircle = 6, msoAnimEffectCrawl = 7, msoAnimEffectDiamond = 8, msoAnimEffectDissolve = 9,
        msoAnimEffectFade = 10, msoAnimEffectFlashOnce = 11, msoAnimEffectPeek = 12, msoAnimEffectPlus = 13, msoAnimEffectRandomBars = 14,
        msoAnimEffectSpiral = 15, msoAnimEffectSplit = 16, msoAnimEffectStretch = 17, msoAnimEffectStrips = 18, msoAnimEffectSwivel = 19,
        msoAnimEffectWedge = 20, msoAnimEffectWheel = 21, msoAnimEffectWipe = 22, msoAnimEffectZoom = 23, msoAnimEffectRandomEffects = 24,
        msoAnimEffectBoomerang = 25, msoAnimEffectBounce = 26, msoAnimEffectColorReveal = 27, msoAnimEffectCredits = 28, msoAnimEffectEaseIn = 29,
        msoAnimEffectFloat = 30, msoAnimEffectGrowAndTurn = 31, msoAnimEffectLightSpeed = 32, msoAnimEffectPinwheel = 33, msoAnimEffectRiseUp = 34,
        msoAnimEffectSwish = 35, msoAnimEffectThinLine = 36, msoAnimEffectUnfold = 37, msoAnimEffectWhip = 38, msoAnimEffectAscend = 39,
        msoAnimEffectCenterRevolve = 40, msoAnimEffectFadedSwivel = 41, msoAnimEffectDescend = 42, msoAnimEffectSling = 43, msoAnimEffectSpinner = 44,
        msoAnimEffectStretchy = 45, msoAnimEffectZip = 46, msoAnimEffectArcUp = 47, msoAnimEffectFadedZoom = 48, msoAnimEffectGlide = 49,
        msoAnimEffectExpand = 50, msoAnimEffectFlip = 51, msoAnimEffectShimmer = 52, msoAnimEffectFold = 53, msoAnimEffectChangeFillColor = 54,
        msoAnimEffectChangeFont = 55, msoAnimEffectChangeFontColor = 56, msoAnimEffectChangeFontSize = 57, msoAnimEffectChangeFontStyle = 58,
        msoAnimEffectGrowShrink = 59, msoAnimEffectChangeLineColor = 60, msoAnimEffectSpin = 61, msoAnimEffectTransparency = 62,
        msoAnimEffectBoldFlash = 63, msoAnimEffectBlast = 64, msoAnimEffectBoldReveal = 65, msoAnimEffectBrushOnColor = 66,
        msoAnimEffectBrushOnUnderline = 67, msoAnimEffectColorBlend = 68, msoAnimEffectColorWave = 69, msoAnimEffectComplementaryColor = 70,
        msoAnimEffectComplementaryColor2 = 71, msoAnimEffectContrastingColor = 72, msoAnimEffectDarken = 73, msoAnimEffectDesaturate = 74,
        msoAnimEffectFlashBulb = 75, msoAnimEffectFlicker = 76, msoAnimEffectGrowWithColor = 77, msoAnimEffectLighten = 78,
        msoAnimEffectStyleEmphasis = 79, msoAnimEffectTeeter = 80, msoAnimEffectVerticalGrow = 81, msoAnimEffectWave = 82,
        msoAnimEffectMediaPlay = 83, msoAnimEffectMediaPause = 84, msoAnimEffectMediaStop = 85, msoAnimEffectPathCircle = 86
    }
    public enum MsoAnimProperty { msoAnimNone = 0, msoAnimX = 1, msoAnimY = 2, msoAnimWidth = 3, msoAnimHeight = 4, msoAnimOpacity = 5, msoAnimRotation = 6, msoAnimColor = 7, msoAnimVisibility = 8 }
    public enum MsoAnimTriggerType { msoAnimTriggerMixed = -1, msoAnimTriggerNone = 0, msoAnimTriggerOnPageClick = 1, msoAnimTriggerWithPrevious = 2, msoAnimTriggerAfterPrevious = 3, msoAnimTriggerOnShapeClick = 4 }
    public enum MsoAnimateByLevel { msoAnimateLevelMixed = -1, msoAnimateLevelNone = 0, msoAnimateTextByAllLevels = 1, msoAnimateTextByFirstLevel = 2 }
    public enum PpActionType
    {
        ppActionMixed = -2, ppActionNone = 0, ppActionNextSlide = 1, ppActionPreviousSlide = 2, ppActionFirstSlide = 3, ppActionLastSlide = 4,
        ppActionLastSlideViewed = 5, ppActionEndShow = 6, ppActionHyperlink = 7, ppActionRunMacro = 8, ppActionRunProgram = 9
    }
    public enum PpBulletType { ppBulletMixed = -2, ppBulletNone = 0, ppBulletUnnumbered = 1, ppBulletNumbered = 2, ppBulletPicture = 3 }
    public enum PpColorSchemeIndex { ppSchemeColorMixed = -2, ppNotSchemeColor = 0, ppBackground = 1, ppForeground = 2, ppShadow = 3, ppTitle = 4, ppFill = 5, ppAccent1 = 6, ppAccent2 = 7, ppAccent3 = 8 }
    public enum PpDateTimeFormat { ppDateTimeFormatMixed = -2, ppDateTimeMdyy = 1, ppDateTimeddddMMMMddyyyy = 2, ppDateTimedMMMMyyyy = 3, ppDateTimeHmm = 10 }
    public enum PpDirection { ppDirectionMixed = -2, ppDirectionLeftToRight = 1, ppDirectionRightToLeft = 2 }
    public enum PpExportMode { ppRelativeToSlide = 1, ppClipRelativeToSlide = 2, ppScaleToFit = 3, ppScaleXY = 4 }
    public enum PpMediaType { ppMediaTypeMixed = -2, ppMediaTypeOther = 1, ppMediaTypeSound = 2, ppMediaTypeMovie = 3 }
    public enum PpMouseActivation { ppMouseClick = 1, ppMouseOver = 2 }
    public enum PpNumberedBulletStyle
    {
        ppBulletStyleMixed = -2, ppBulletAlphaLCPeriod = 0, ppBulletAlphaUCPeriod = 1, ppBulletArabicParenRight = 2, ppBulletArabicPeriod = 3,
        ppBulletRomanLCParenBoth = 4, ppBulletRomanLCParenRight = 5, ppBulletRomanLCPeriod = 6, ppBulletRomanUCPeriod = 7,
        ppBulletAlphaLCParenBoth = 8, ppBulletAlphaLCParenRight = 9, ppBulletAlphaUCParenBoth = 10, ppBulletAlphaUCParenRight = 11,
        ppBulletArabicParenBoth = 12, ppBulletArabicPlain = 13, ppBulletRomanUCParenBoth = 14, ppBulletRomanUCParenRight = 15
    }
    public enum PpParagraphAlignment { ppAlignmentMixed = -2, ppAlignLeft = 1, ppAlignCenter = 2, ppAlignRight = 3, ppAlignJustify = 4, ppAlignDistribute = 5 }
    public enum PpPlaceholderType
    {
        ppPlaceholderMixed = -2, ppPlaceholderTitle = 1, ppPlaceholderBody = 2, ppPlaceholderCenterTitle = 3, ppPlaceholderSubtitle = 4,
        ppPlaceholderVerticalTitle = 5, ppPlaceholderVerticalBody = 6, ppPlaceholderObject = 7, ppPlaceholderChart = 8, ppPlaceholderBitmap = 9,
        ppPlaceholderMediaClip = 10, ppPlaceholderOrgChart = 11, ppPlaceholderTable = 12, ppPlaceholderSlideNumber = 13, ppPlaceholderHeader = 14,
        ppPlaceholderFooter = 15, ppPlaceholderDate = 16, ppPlaceholderVerticalObject = 17, ppPlaceholderPicture = 18
    }
    public enum PpShapeFormat { ppShapeFormatGIF = 0, ppShapeFormatJPG = 1, ppShapeFormatPNG = 2, ppShapeFormatBMP = 3, ppShapeFormatWMF = 4, ppShapeFormatEMF = 5 }
    /// <summary>
    /// Only the first twelve layouts; PowerPoint's PpSlideLayout also has larger numbers, such as
    /// the custom layout, which have no name here.
    /// </summary>
    public enum PpSlideLayout
    {
        ppLayoutMixed = -2, ppLayoutTitle = 1, ppLayoutText = 2, ppLayoutTwoColumnText = 3, ppLayoutTable = 4, ppLayoutTextAndChart = 5,
        ppLayoutChartAndText = 6, ppLayoutOrgchart = 7, ppLayoutChart = 8, ppLayoutTextAndClipart = 9, ppLayoutClipartAndText = 10,
        ppLayoutTitleOnly = 11, ppLayoutBlank = 12
    }
    public enum PpSlideShowAdvanceMode { ppSlideShowAdvanceModeMixed = -2, ppSlideShowManualAdvance = 1, ppSlideShowUseSlideTimings = 2, ppSlideShowRehearseNewTimings = 3 }
    public enum PpSlideShowRangeType { ppShowRangeTypeMixed = -2, ppShowAll = 1, ppShowSlideRange = 2, ppShowNamedSlideShow = 3 }
    public enum PpSlideShowState { ppSlideShowStateMixed = -2, ppSlideShowRunning = 1, ppSlideShowPaused = 2, ppSlideShowBlackScreen = 3, ppSlideShowWhiteScreen = 4, ppSlideShowDone = 5 }
    public enum PpSlideShowType { ppShowTypeMixed = -2, ppShowTypeSpeaker = 1, ppShowTypeWindow = 2, ppShowTypeKiosk = 3 }
    public enum PpSoundFormatType { ppSoundFormatMixed = -2, ppSoundNone = 0, ppSoundWAV = 1, ppSoundMIDI = 2, ppSoundFormatCDAudio = 3 }
    public enum PpWindowState { ppWindowNormal = 1, ppWindowMinimized = 2, ppWindowMaximized = 3 }
    /// <summary>
    /// Two members only; PowerPoint's PpSaveAsFileType lists many more formats.
    /// </summary>
    public enum PpSaveAsFileType { ppSaveAsPresentation = 1, ppSaveAsDefault = 11 }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateToggle = -3, msoTriStateMixed = -2 }
    public enum MsoArrowheadStyle { msoArrowheadStyleMixed = -2, msoArrowheadNone = 1, msoArrowheadTriangle = 2, msoArrowheadOpen = 3, msoArrowheadStealth = 4, msoArrowheadDiamond = 5, msoArrowheadOval = 6 }
    /// <summary>
    /// A small subset of Office's MsoAutoShapeType; most shapes, such as the ones numbered between
    /// the oval and the donut, have no member here.
    /// </summary>
    public enum MsoAutoShapeType
    {
        msoShapeMixed = -2, msoShapeNotPrimitive = 138, msoShapeRectangle = 1, msoShapeParallelogram = 2, msoShapeTrapezoid = 3, msoShapeDiamond = 4,
        msoShapeRoundedRectangle = 5, msoShapeOctagon = 6, msoShapeIsoscelesTriangle = 7, msoShapeRightTriangle = 8, msoShapeOval = 9,
        msoShapeDonut = 18, msoShapeRectangularCallout = 105, msoShapeRoundedRectangularCallout = 106, msoShapeOvalCallout = 107,
        msoShapeCloudCallout = 108, msoShapeLineCallout1 = 109, msoShapeLineCallout2 = 110, msoShapeLineCallout3 = 111, msoShapeLineCallout4 = 112,
        msoShapeLineCallout1AccentBar = 113, msoShapeLineCallout2AccentBar = 114, msoShapeLineCallout3AccentBar = 115, msoShapeLineCallout4AccentBar = 116,
        msoShapeLineCallout1NoBorder = 117, msoShapeLineCallout2NoBorder = 118, msoShapeLineCallout3NoBorder = 119, msoShapeLineCallout4NoBorder = 120,
        msoShapeLineCallout1BorderandAccentBar = 121, msoShapeLineCallout2BorderandAccentBar = 122, msoShapeLineCallout3BorderandAccentBar = 123,
        msoShapeLineCallout4BorderandAccentBar = 124
    }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4, msoBarPopup = 5, msoBarMenuBar = 6 }
    public enum MsoBarProtection { msoBarNoProtection = 0, msoBarNoCustomize = 1, msoBarNoResize = 2, msoBarNoMove = 4 }
    public enum MsoColorType { msoColorTypeMixed = -2, msoColorTypeRGB = 1, msoColorTypeScheme = 2 }
    public enum MsoConnectorType { msoConnectorTypeMixed = -2, msoConnectorStraight = 1, msoConnectorElbow = 2, msoConnectorCurve = 3 }
    /// <summary>
    /// Skips the numbers between the combo box and the popup, which Office uses for further
    /// dropdown kinds.
    /// </summary>
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4, msoControlPopup = 10 }
    public enum MsoFileDialogType { msoFileDialogOpen = 1, msoFileDialogSaveAs = 2, msoFileDialogFilePicker = 3, msoFileDialogFolderPicker = 4 }
    public enum MsoFillType { msoFillMixed = -2, msoFillSolid = 1, msoFillPatterned = 2, msoFillGradient = 3, msoFillTextured = 4, msoFillBackground = 5, msoFillPicture = 6 }
    public enum MsoGradientColorType { msoGradientColorMixed = -2, msoGradientOneColor = 1, msoGradientTwoColors = 2, msoGradientPresetColors = 3, msoGradientMultiColor = 4 }
    public enum MsoGradientStyle { msoGradientMixed = -2, msoGradientHorizontal = 1, msoGradientVertical = 2, msoGradientDiagonalUp = 3, msoGradientDiagonalDown = 4, msoGradientFromCorner = 5, msoGradientFromTitle = 6, msoGradientFromCenter = 7 }
    /// <summary>
    /// Only one preset gradient besides mixed; Office's enumeration has many more.
    /// </summary>
    public enum MsoPresetGradientType { msoPresetGradientMixed = -2, msoGradientEarlySunset = 1 }
    /// <summary>
    /// Only the first preset text effect; Office numbers many more from 1 upward.
    /// </summary>
    public enum MsoPresetTextEffect { msoTextEffectMixed = -2, msoTextEffect1 = 0 }
    public enum MsoPresetTextEffectShape { msoTextEffectShapeMixed = -2, msoTextEffectShapePlainText = 1 }
    /// <summary>
    /// Ends at SmartArt; Office's MsoShapeType also has members numbered above 24, which cast to
    /// this type only as bare numbers.
    /// </summary>
    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2, msoAutoShape = 1, msoCallout = 2, msoChart = 3, msoComment = 4, msoFreeform = 5, msoGroup = 6,
        msoEmbeddedOLEObject = 7, msoFormControl = 8, msoLine = 9, msoLinkedOLEObject = 10, msoLinkedPicture = 11, msoOLEControlObject = 12,
        msoPicture = 13, msoPlaceholder = 14, msoTextEffect = 15, msoMedia = 16, msoTextBox = 17, msoScriptAnchor = 18, msoTable = 19,
        msoCanvas = 20, msoDiagram = 21, msoInk = 22, msoInkComment = 23, msoSmartArt = 24
    }
    public enum MsoTextOrientation
    {
        msoTextOrientationMixed = -2, msoTextOrientationHorizontal = 1, msoTextOrientationUpward = 2, msoTextOrientationDownward = 3,
        msoTextOrientationVerticalFarEast = 4, msoTextOrientationVertical = 5, msoTextOrientationHorizontalRotatedFarEast = 6
    }
}

namespace Extensibility
{
    /// <summary>
    /// Lacks the solution and UI-setup modes that Office's ext_ConnectMode also defines.
    /// </summary>
    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2, ext_cm_CommandLine = 3 }
    /// <summary>
    /// Lacks the UI-setup-complete and solution-closed modes of Office's ext_DisconnectMode.
    /// </summary>
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1 }
}
