// Stand-in for ShellLib, the Windows shell file operations wrapper.
using System.IO;

namespace ShellLib
{
	public class ShellFileOperation
	{
		public static bool DeleteFile(string fileName)
		{
			File.Delete(fileName) ;
			return true ;
		}
	}
}
