/*
 * Pairs the path reported by FileRetrieved with a FileInfo built from it.
 */
using System.IO;

namespace Signage.Assets;

public class FileBasedAssetsInfo
{

	public FileBasedAssetsInfo(FileInfo fileInfo, string path)
	{
		Path = path;
		IoFileInfo = fileInfo;
	}

	public string Path { get; }

	public FileInfo IoFileInfo { get; }
}
