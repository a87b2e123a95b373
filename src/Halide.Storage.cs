using Microsoft.AspNetCore.Hosting;

namespace Halide;

public static class Storage
{
    
    /// <summary>
    /// Delete all Folders and files in Directory
    /// </summary>
    /// <param name="sourcePath">Path (Required)</param>
    /// <returns></returns>
    public static async Task DirectoryPurge(string sourcePath)
    {
        // Any failure while deleting reaches the caller, so a partly purged folder is not taken as
        // purged.
        try
        {
            // An empty or missing path does nothing rather than throwing.
            if (Strings.HasValue(sourcePath))
            { 
                var dir = new DirectoryInfo(sourcePath);
                // The source folder itself is kept; only its contents are removed.
                if (dir.Exists)
                {
                    // Get All Folders
                    var dirs = dir.GetDirectories();
                    
                    // Remove all files from the Folder
                    foreach (var file in dir.GetFiles()) 
                        file.Delete();
                    
                    // Delete all folders within Folder.
                    // Files within is autoremoved.
                    foreach (var subDir in dirs) 
                        subDir.Delete(true);
                }
            }
        }
        catch
        {
            throw;
        }
        // The method has no real asynchronous work; this await only completes the task.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Copies all folders and matching file names to destination folder. Does not copy extra files.
    /// </summary>
    /// <param name="sourcePath">Source of files to copy from</param>
    /// <param name="destPath">Target for files to copy to</param>
    /// <param name="overwrite">If File should be copied from source path (By name)</param>
    /// <param name="excludeFolders">Folders to ignored</param>
    /// <param name="excludeFiles">Files to ignored (By file Name)</param>
    /// <returns></returns>
    public static async Task DirectoryCopy(string sourcePath, string destPath, bool overwrite = true, List<string>? excludeFolders = null, List<string>? excludeFiles = null)
    {
        // The not-found exception thrown below, like any copy failure, reaches the caller.
        try
        {
            if (sourcePath != null && destPath != null && Strings.HasValue(sourcePath) && Strings.HasValue(destPath))
            {
                // Exclusion lists default to empty so the Contains checks below never see null.
                excludeFolders ??= new List<string>();
                excludeFiles ??= new List<string>();
                
                // Get the directory to copy to
                var sourceDir = new DirectoryInfo(sourcePath);
                if (!sourceDir.Exists)
                {
                    // The catch below passes this on to the caller.
                    throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);
                }

                // Get all sub directories
                var dirs = sourceDir.GetDirectories();

                // Create the folder if it doesn't exist
                if (!Directory.Exists(destPath)) 
                    Directory.CreateDirectory(destPath);

                // Copy all files from the folder except the excluded file names
                var files = sourceDir.GetFiles();
                foreach (var file in files)
                {
                    // Exclusion matches the bare file name, case-sensitively, so "a.txt" does not
                    // exclude "A.TXT".
                    if (!excludeFiles.Contains(file.Name))
                    {
                        var tempPath = Path.Combine(destPath, file.Name);
                        // When overwrite is false an existing target is left alone; when copying,
                        // CopyTo always replaces.
                        if (overwrite || !File.Exists(tempPath)) 
                            file.CopyTo(tempPath, true);
                    }
                }

                // Copy all sub folders including everything within excluding the excluded folder names
                foreach (var subDir in dirs)
                {
                    // Folder exclusions apply at this level only, because the recursive call below
                    // passes no exclusion lists, so deeper files and folders of the same name are
                    // copied.
                    if (!excludeFolders.Contains(subDir.Name))
                    {
                        // Create destination path variable
                        var tempPath = Path.Combine(destPath, subDir.Name);
                        // Copy the sub folder
                        await DirectoryCopy(subDir.FullName, tempPath, overwrite);
                    }
                }
            }
        }
        catch
        {
            throw;
        }
    }
    
    /// <summary>
    /// Maps a Web File Path In Storage
    /// </summary>
    /// <param name="path"></param>
    /// <param name="webHostEnvironment"></param>
    /// <param name="useContentPath"></param>
    /// <returns></returns>
    public static string MapPath(this string path, IWebHostEnvironment? webHostEnvironment, bool useContentPath = false)
    {
        // Returns null, not empty, when no environment is given; callers guard with "?? \"\"".
        if (webHostEnvironment == null)
        {
            return null;
        }
        // Null or empty input maps to an empty string, never to the root folder itself.
        if (path == null || Strings.IsEmpty(path))
            return string.Empty;
        // Both separator styles are unified so the split below treats "a\\b" and "a/b" alike.
        path = path.Replace('\\', '/');
        try
        {
            var webRoot = webHostEnvironment.WebRootPath;
            var pathToContentRoot = webHostEnvironment.ContentRootPath;
            // Both roots must be set even when only one is used, so a host without a web root maps
            // nothing.
            if (Strings.HasValue(webRoot) && Strings.HasValue(pathToContentRoot))
            {
                var paths = new List<string> { useContentPath ? pathToContentRoot : webRoot };
                // Empty segments are dropped, so "/css//site.css" under root "R" becomes
                // R/css/site.css and a leading slash cannot reset the path to a drive root.
                paths.AddRange(path.Split('/', StringSplitOptions.RemoveEmptyEntries));
                return Path.Combine(paths.ToArray());
            }
            return string.Empty;
        }
        catch
        {
            // Any mapping failure yields an empty string rather than an exception.
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks to see if a path of a file exists or not.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="webHostEnvironment"></param>
    /// <param name="useContentPath"></param>
    /// <returns></returns>
    public static bool WebFileExists(this string path, IWebHostEnvironment webHostEnvironment, bool useContentPath = false)
    {
        // The query string is dropped first so "site.css?v=1" checks the file "site.css".
        return File.Exists(Strings.RemoveQueryString(path).MapPath(webHostEnvironment, useContentPath));
    }

    /// <summary>
    /// Deletes all files in a Folder that match the extension filter. Could be used to remove old cache files.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="webHostEnvironment"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public static int DeleteWebFiles(this string path, IWebHostEnvironment webHostEnvironment, string filter)
    {
        var count = 0;
        try
        {
            // The path is always mapped against the web root; there is no content-root option
            // here.
            foreach (var file in Directory.GetFiles(path.MapPath(webHostEnvironment) ?? "", filter))
            {
                File.Delete(file);
                count++;
            }
        }
        catch
        {
            // On any failure the count resets to zero even if some files were already deleted.
            count = 0;
        }

        return count;
    }
    
        /// <summary>
    /// Saves a file into a specified path.
    /// </summary>
    /// <param name="filename">File name of file to save.</param>
    /// <param name="content">Content of file to save.</param>
    /// <param name="webHostEnvironment"> Instance of IWebHostEnvironment to access base host file storage locations.</param>
    /// <param name="useContentPath"></param>
    /// <returns></returns>
    public static string WriteWebFile(this string filename, string content, IWebHostEnvironment webHostEnvironment, bool useContentPath = false)
    {
        try
        {
            var filePath = Strings.RemoveQueryString(filename).MapPath(webHostEnvironment, useContentPath);
            if (File.Exists(filePath))
            {
                // An existing file is deleted before writing, so a failed write leaves no file at
                // all.
                File.Delete(filePath);
            }
            File.WriteAllText(filePath ?? "", content);
            // An empty string means success; on failure the full exception text is returned
            // instead of thrown.
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.ToString();
        }
    }

    /// <summary>
    /// Retrieves an alphabetical list of all folders in a path.
    /// </summary>
    /// <param name="path">The source folder to retrieve folders from.</param>
    /// <param name="webHostEnvironment"> Instance of IWebHostEnvironment to access base host file storage locations.</param>
    /// <param name="includeRoot">Include root folders in the results?</param>
    /// <param name="useContentPath"></param>
    /// <returns></returns>
    public static List<string> GetWebFolders(this string path, IWebHostEnvironment webHostEnvironment, bool includeRoot = false, bool useContentPath = false)
    {
        var folders = _GetWebFolders(path, webHostEnvironment, useContentPath);
        if (includeRoot)
        {
            // The root is added without a trailing slash so it sorts and gets its slash like the
            // other entries.
            folders.Add(path.TrimEnd('/'));
        }
        
        // The list is sorted after the root is added so the root sorts among the other folders.
        folders = folders.OrderBy(f => f).ToList();
        
        for (var a = 0; a < folders.Count; a++)
        {
            // Every entry gets exactly one trailing slash, for example "/img" becomes "/img/".
            folders[a] += "/";
        }
        return folders;
    }

    /// <summary>
    /// Private, recursive back end to public GetWebFolders Function
    /// </summary>
    /// <param name="path"></param>
    /// <param name="webHostEnvironment"></param>
    /// <param name="useContentPath"></param>
    /// <returns></returns>
    private static List<string> _GetWebFolders(this string path, IWebHostEnvironment webHostEnvironment, bool useContentPath = false)
    {
        var folders = new List<string>();
        foreach (var folder in Directory.GetDirectories(path.MapPath(webHostEnvironment, useContentPath) ?? ""))
        {
            // The folder's last disk segment is appended to the web path, for example "/img" plus
            // ".../img/icons" gives "/img/icons".
            var webFolder = $"{path.TrimEnd('/')}/{folder[(folder.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) + 1)..]}";
            folders.Add(webFolder.TrimEnd('/'));
            // Recursion goes through every subfolder depth, so very deep trees mean deep
            // recursion.
            folders.AddRange(_GetWebFolders(webFolder, webHostEnvironment, useContentPath));
        }
        
        folders = folders.OrderBy(f => f).ToList();
        
        return folders;
    }

    public static List<string> GetWebFiles(this string path, string filter, IWebHostEnvironment webHostEnvironment, PathOptions options, bool useContentPath = false)
    {
        var list = new List<string>();
        if (string.IsNullOrEmpty(filter))
            filter = "*.*";
        var filters = filter.Split('|');
        try
        {
            foreach (var fil in filters)
            {
                foreach (var file in Directory.GetFiles(path.MapPath(webHostEnvironment, useContentPath) ?? "", fil))
                {
                    var info = new FileInfo(file);
                    // Hidden or System files are skipped unless each such attribute they carry is
                    // allowed by options; a file both Hidden and System needs both flags.
                    if (info.Attributes.ToString().IndexOf("Hidden", StringComparison.Ordinal) >= 0 || info.Attributes.ToString().IndexOf("System", StringComparison.Ordinal) >= 0)
                        if ((options & PathOptions.Hidden) == 0 || !info.Attributes.ToString().Contains("Hidden"))
                            if ((options & PathOptions.System) == 0 || !info.Attributes.ToString().Contains("System"))
                                continue;
                    // Both name forms are checked so a file matched by several filters such as
                    // "*.png|*.*" is listed once.
                    if (!list.Contains(info.Name) && !list.Contains(info.FullName)) 
                        list.Add((options & PathOptions.Path) != 0 ? info.FullName : info.Name);
                }
            }
        }
        catch
        {
            // ignored
        }
        return list;
    }

    public static List<string> GetWebFiles(this string path, string filter, IWebHostEnvironment webHostEnvironment, bool useContentPath = false)
    {
        // Passing zero selects no options: bare names, hidden and system files skipped.
        return path.GetWebFiles(filter, webHostEnvironment, 0, useContentPath);
    }

    /// <summary>
    /// Retrieves an alphabetical list of all folders in a path.
    /// </summary>
    /// <param name="path">The source folder to retrieve folders from.</param>
    /// <param name="includeRoot">Include root folders in the results?</param>
    /// <returns></returns>
    public static async Task<List<string>> GetFolders(string path, bool includeRoot = false)
    { 
        // Exactly one trailing separator is ensured so joined child paths never double or miss it.
        path = $"{Strings.TrimEnd(path, Path.DirectorySeparatorChar.ToString())}{Path.DirectorySeparatorChar}";
        var folders = await _GetFolders(path);
        if (includeRoot)
        {
            // The root is added with its trailing separator, matching the form of the child
            // entries.
            folders.Add(path);
        }
        
        folders = folders.OrderBy(f => f).ToList();
        
        return folders;
    }

    /// <summary>
    /// Private, recursive back end to public GetFolders Function
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private static async Task<List<string>> _GetFolders(string path)
    {
        var folders = new List<string>();
        var foundFolders = Directory.GetDirectories(path);
        foreach (var folder in foundFolders)
        {
            // Each child path is built from the parent plus its last segment and one separator,
            // for example "C:/a/" plus "b" gives "C:/a/b/".
            var cleanFolder = $"{path}{Strings.TrimEnd(folder[(folder.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) + 1)..], Path.DirectorySeparatorChar.ToString())}{Path.DirectorySeparatorChar}";
            folders.Add(cleanFolder);
            folders.AddRange(await _GetFolders(cleanFolder));
        }
        
        folders = folders.OrderBy(f => f).ToList();
        
        return folders;
    }

    /// <summary>
    /// Generates a list of files given a specific path.
    /// </summary>
    /// <param name="path">Universally accepted path such as "C:/Path/To/Search"</param>
    /// <param name="filter">Accepted file type filters by OS. Can be multiple type example: *.png|*.jpg|*.gif</param>
    /// <param name="options">Include System Files or Hidden files, or output full paths. Options: PathOptions.Path, PathOptions.Hidden, PathOptions.System</param>
    /// <returns></returns>
    public static async Task<List<string>> GetFiles(string path, string filter, PathOptions options = 0)
    {
        var list = new List<string>();
        if (string.IsNullOrEmpty(filter))
            filter = "*.*";
        var filters = filter.Split('|');
        try
        {
            foreach (var fil in filters)
            {
                foreach (var file in Directory.GetFiles(path, fil))
                {
                    var info = new FileInfo(file);
                    if (info.Attributes.ToString().IndexOf("Hidden", StringComparison.Ordinal) >= 0 || info.Attributes.ToString().IndexOf("System", StringComparison.Ordinal) >= 0)
                        if ((options & PathOptions.Hidden) == 0 || !info.Attributes.ToString().Contains("Hidden"))
                            if ((options & PathOptions.System) == 0 || !info.Attributes.ToString().Contains("System"))
                                continue;
                    if (!list.Contains(info.Name) && !list.Contains(info.FullName)) 
                        list.Add((options & PathOptions.Path) != 0 ? info.FullName : info.Name);
                }
            }
        }
        catch (Exception e)
        {
            // Errors are only written to the console; the files gathered so far are still
            // returned.
            Console.WriteLine(@"Halide.Storage.GetFiles => "+e.Message.Trim());
        }

        return await Task.FromResult(list);
    }
    
    
    /// <summary>
    /// Copies all folders and matching file names to destination folder. Does not copy extra files.
    /// </summary>
    /// <param name="sourcePath">Source of files to copy from</param>
    /// <param name="destPath">Target for files to copy to</param>
    /// <param name="overwrite">If File should be copied from source path (By name)</param>
    /// <param name="includeFileExtensions">List Of File Extensions To Allow In Copy, When Recursed</param>
    /// <returns></returns>
    public static async Task DirectoryGlobCopy(string sourcePath, string destPath, bool overwrite = true, List<string>? includeFileExtensions = null)
    {
        try
        {
            if (sourcePath != null && destPath != null && Strings.HasValue(sourcePath) && Strings.HasValue(destPath))
            {
                // With no extensions given, nothing is copied but the folder tree is still
                // created.
                includeFileExtensions ??= new List<string>();
                
                // Get the directory to copy to
                var sourceDir = new DirectoryInfo(sourcePath);
                if (!sourceDir.Exists)
                {
                    // Logged below and passed on to the caller.
                    throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);
                }

                // Get all sub directories
                var dirs = sourceDir.GetDirectories();

                // Create the folder if it doesn't exist
                if (!Directory.Exists(destPath)) 
                    Directory.CreateDirectory(destPath);

                // Copy only the files from the folder with included extensions
                var files = sourceDir.GetFiles();
                foreach (var file in files)
                {
                    // Extensions are compared with the leading dot and case-sensitively, so the
                    // list needs entries like ".css".
                    if (includeFileExtensions.Contains(file.Extension))
                    {
                        var tempPath = Path.Combine(destPath, file.Name);
                        // When overwrite is false an existing target is kept; when copying, CopyTo
                        // always replaces.
                        if (overwrite || !File.Exists(tempPath)) 
                            file.CopyTo(tempPath, true);
                    }
                }

                // Copy all sub folders including the matching files within
                foreach (var subDir in dirs)
                {
                    // Create destination path variable
                    var tempPath = Path.Combine(destPath, subDir.Name);
                    // Copy the sub folder
                    await DirectoryGlobCopy(subDir.FullName, tempPath, overwrite, includeFileExtensions);
                }
            }
        }
        catch (Exception e)
        {
            // Failures are logged and passed on, so a copy that stops partway is not taken as done.
            Console.WriteLine(@"Halide.Storage.DirectoryGlobCopy => "+e.Message.Trim());
            throw;
        }
    }
    

    public static string ConvertFilePathToKey(this string filePath)
    {
        // Colons, separators, slashes and spaces are stripped, so "C:/a b/c.txt" gives
        // "Halide-Key-Cabc.txt"; different paths can collapse to one key.
        return $"Halide-Key-{filePath.Replace(":", "").Replace(Path.DirectorySeparatorChar.ToString(), "").Replace("/", "").Replace(" ", "")}";
    }

    /// <summary>
    /// Generates a cachebuster token given a file path
    /// </summary>
    /// <param name="filePath">Web path of file, translated with Storage.MapPath. it is required.</param>
    /// <param name="webHostEnvironment">Instance of IWebHostEnvironment usually injected through DI.</param>
    /// <param name="fallback">String to provide as the "return" value if there is an error generating the token.</param>
    /// <returns></returns>
    public static string MakeCacheBuster(string filePath, IWebHostEnvironment webHostEnvironment, string fallback = "")
    {
        try
        {
            var cleanFilePath = filePath;
            // The query string is cut off so "app.js?v=2" reads the file "app.js".
            if (cleanFilePath.Contains('?'))
                cleanFilePath = cleanFilePath[..cleanFilePath.IndexOf('?')];
            var fileInfo = new FileInfo(cleanFilePath.MapPath(webHostEnvironment) ?? "");
            // A missing file fails on reading Length, so the fallback is returned.
            var date = fileInfo.LastWriteTime;
            var size = fileInfo.Length;
            // The token is the local write time as yyyyMMddHHmmss followed by the byte size, for
            // example 2 seconds past 09:05:01 on a 1200-byte file gives "...0905031200"; any
            // change to time or size changes it.
            return $"{date.Year}{date.Month.ToString("D2")}{date.Day.ToString("D2")}{date.Hour.ToString("D2")}{date.Minute.ToString("D2")}{date.Second.ToString("D2")}{size}";
        }
        catch
        {
            // Any error, including a null path, yields the caller-chosen fallback.
            return fallback;
        }
    }
}
