// Stand-in for iTunesLib, the COM interface of the iTunes program (a host program that does not
// exist here): iTunesAppClass.LibraryPlaylist.AddFile records each file it is given, one full path
// per line, in %LOCALAPPDATA%\CyviMex\itunes-library.txt, which plays the part of the iTunes
// library. A missing file fails the way iTunes reports it, with an exception.
using System;
using System.IO;

namespace iTunesLib
{
    public class IITOperationStatus
    {
        public bool InProgress { get; internal set; }
    }

    public class IITLibraryPlaylist
    {
        public static string LibraryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyviMex", "itunes-library.txt");

        public IITOperationStatus AddFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The file could not be added to the library.", filePath);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(LibraryFile));
            File.AppendAllText(LibraryFile, Path.GetFullPath(filePath) + Environment.NewLine);
            return new IITOperationStatus();
        }
    }

    public class iTunesAppClass
    {
        public IITLibraryPlaylist LibraryPlaylist { get; } = new IITLibraryPlaylist();
    }
}
