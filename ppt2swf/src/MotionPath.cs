using ppt2swf.utils;
using office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
