/*
 * Attaches a file to the selected slide or to the whole presentation: InsertLink's dialog, with the movie
 * of the "insertattachment" screen in file mode.
 */
using TelbeTra.Base;

namespace TelbeTra
{
	public class InsertFile : InsertLink
	{
		public InsertFile() : base(Constants.INSERT_FILE_MODE, "windowTextFile")
		{
		}
	}
}
