// Example: the host hands in IWebHostEnvironment; the app calls Halide on its files and folders.
using Halide;

// Uses the folder named by the first argument, or else a new temporary folder, as the content
// root.
var folder = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.CreateTempSubdirectory("halide-example-").FullName;
// The tests expect WriteWebFile to report a missing folder rather than create it, so wwwroot/css
// is made here first.
Directory.CreateDirectory(Path.Combine(folder, "wwwroot", "css"));
var env = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = folder, WebRootPath = "wwwroot" }).Environment;

// An empty string from WriteWebFile means the write succeeded.
Console.WriteLine($"WriteWebFile: '{"/css/site.css".WriteWebFile("body { }", env)}'");
Console.WriteLine($"WebFileExists: {"/css/site.css?v=1".WebFileExists(env)}");
Console.WriteLine($"MakeCacheBuster: {Storage.MakeCacheBuster("/css/site.css", env)}");
Console.WriteLine($"GetWebFolders: {string.Join(", ", "/".GetWebFolders(env, true))}");
Console.WriteLine($"GetWebFiles: {string.Join(", ", "/css".GetWebFiles("*.css", env))}");

var copy = Path.Combine(folder, "copy");
await Storage.DirectoryCopy(env.WebRootPath, copy);
Console.WriteLine($"DirectoryCopy: {string.Join(", ", await Storage.GetFolders(copy, true))}");
// The purge empties the copy but keeps the folder itself, so the count printed next should be
// zero.
await Storage.DirectoryPurge(copy);
Console.WriteLine($"DirectoryPurge: {Directory.GetFileSystemEntries(copy).Length} entries left in {copy}");
