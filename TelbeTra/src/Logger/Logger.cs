// The namespace Util/PreviewSlide.cs imports. Coral's classes log through log4net directly
// (LogManager.GetLogger), so it holds no type of its own.
namespace TelbeTra.Logger
{
}
