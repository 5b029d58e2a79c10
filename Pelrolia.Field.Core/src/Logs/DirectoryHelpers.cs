/*
 * Finds app files on device storage. It lists the sibling directories of the app-data and cache
 * directories, searches them by file name, and gathers per-folder file listings. A failure in one
 * folder is skipped so that the rest can still be read.
 */
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Logs;

public static class DirectoryHelpers
{
    /// <summary>
    /// Gives a "tmp" folder next to the app-data directory. If that directory has no parent, the
    /// exception is caught and the app-data directory itself is returned.
    /// </summary>
    public static string GetTempDirectory()
    {
        try
        {
            var dir = new DirectoryInfo(FileSystem.AppDataDirectory);

            return Path.Combine(dir.Parent.FullName, "tmp");
        }
        catch (Exception)
        {
            return FileSystem.AppDataDirectory;
        }
    }

    /// <summary>
    /// Union removes duplicate paths when both directories share a parent. If the app-data
    /// directory has no parent, the null-conditional chain returns null. On an exception, the array
    /// holds the error message in place of paths.
    /// </summary>
    public static string[] GetDirectories()
    {
        try
        {
            var appDirectory = new DirectoryInfo(FileSystem.AppDataDirectory);
            var cacheDirectory = new DirectoryInfo(FileSystem.CacheDirectory);
            
            return appDirectory?.Parent?.GetDirectories().Select(x => x.FullName)
                .Union(
                cacheDirectory?.Parent.GetDirectories().Select(x => x.FullName)
                ).ToArray();
        }
        catch (Exception ex)
        {
            return new string[] { ex.Message };
        }
    }

    /// <summary>
    /// Tries the path exactly as given first. Otherwise it keeps only the file name and checks the
    /// top level of each listed directory. For example, a missing "/old/x.jpg" leads to a search
    /// for "x.jpg" in each directory. The FileNotFoundException lists every directory that was
    /// searched.
    /// </summary>
    public static string FindFile(string fileName)
    {
        if (File.Exists(fileName))
        {
            return fileName;
        }

        fileName = Path.GetFileName(fileName);

        var directories = GetDirectories();

        foreach (var folderPath in directories)
        {
            try
            {
                var filePath = Path.Combine(folderPath, fileName);

                if (File.Exists(filePath))
                {
                    return filePath;
                }
            }
            catch (Exception)
            {
                //ignore -- permissions issues
            }
        }

        throw new FileNotFoundException($"Cannot find file {fileName} in directories {string.Join(", ", directories)}");
    }

    /// <summary>
    /// Keys are folder paths and values are the top-level files only. A folder that cannot be read
    /// is simply left out.
    /// </summary>
    public static Dictionary<string, string[]> GetAllFiles()
    {
        var directories = GetDirectories();

        Dictionary<string, string[]> files = new Dictionary<string, string[]>();

        foreach (var folderPath in directories)
        {
            try
            {
                var filePaths = Directory.GetFiles(folderPath);

                files.Add(folderPath, filePaths);
            }
            catch (Exception)
            {
                //ignore -- permissions issues
            }
        }

        return files;
    }

    /// <summary>
    /// Returns every file directly inside the app-data and cache directories, with no filter on
    /// type and no subfolders. Unlike the other helpers, it catches no exceptions.
    /// </summary>
    public static string[] GetPictures()
    {
        var appDirectory = new DirectoryInfo(FileSystem.AppDataDirectory);
        var cacheDirectory = new DirectoryInfo(FileSystem.CacheDirectory);
        
        var filePaths = new List<string>();

        filePaths.AddRange(appDirectory.GetFiles().Select(x => x.FullName));
        filePaths.AddRange(cacheDirectory.GetFiles().Select(x => x.FullName));
        
        return filePaths.ToArray();
    }
}
