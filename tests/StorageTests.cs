/*
 * Tests Halide's Storage helpers against a real temporary folder. Each test builds files with
 * Make, then calls either the web-path extension methods or the static Storage methods. Results
 * are checked against paths built from the same environment. The constructor creates the content
 * root and its wwwroot before it builds the environment, and Dispose deletes the whole tree, so no
 * two tests share files.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace Halide.Tests;

/// <summary>
/// Each test gets a new content root with a wwwroot, and the environment ASP.NET Core builds over it.
/// </summary>
public class StorageTests : IDisposable
{
    /// <summary>
    /// This field initialiser runs before the constructor, so the root exists before wwwroot is
    /// created inside it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("halide-").FullName;
    private readonly IWebHostEnvironment _env;

    public StorageTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "wwwroot"));
        // A builder is made only to get an IWebHostEnvironment, whose WebRootPath comes from the
        // relative "wwwroot" under _root.
        _env = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = _root, WebRootPath = "wwwroot" }).Environment;
    }

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Writes a file under the content root, creating its folders.
    /// </summary>
    private string Make(string relative, string content = "x")
    {
        var file = Path.Combine(_root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
        return file;
    }

    /// <summary>
    /// Expected paths are built from the environment, so they follow whatever root and separator
    /// the host resolved.
    /// </summary>
    private string Web(string relative) => Path.Combine(_env.WebRootPath, relative);

    [Fact]
    public void MapPath_JoinsSegmentsUnderTheChosenRoot()
    {
        // The leading slash and the doubled slash are expected to fold into one path under the web
        // root. Empty input gives an empty string, and a null environment gives null.
        Assert.Equal(Web("css/site.css"), "/css//site.css".MapPath(_env));
        // Passing true maps against the content root instead of the web root.
        Assert.Equal(Path.Combine(_root, "data", "a.json"), "/data/a.json".MapPath(_env, true));
        Assert.Equal("", "".MapPath(_env));
        Assert.Null("/css/site.css".MapPath(null));
    }

    [Fact]
    public void WebFileExists_IgnoresQueryString()
    {
        Make("wwwroot/css/site.css");
        Assert.True("/css/site.css?v=1".WebFileExists(_env));
        Assert.False("/css/missing.css".WebFileExists(_env));
    }

    [Fact]
    public void WriteWebFile_WritesOrReplacesAndReportsFailure()
    {
        Make("wwwroot/a.txt", "old");
        // The query string is dropped before the write, the existing content is replaced, and an
        // empty result means success.
        Assert.Equal("", "/a.txt?v=2".WriteWebFile("new", _env));
        Assert.Equal("new", File.ReadAllText(Web("a.txt")));

        // A missing folder is not created, and the failure comes back as text naming the
        // exception.
        Assert.Contains(nameof(DirectoryNotFoundException), "/missing/b.txt".WriteWebFile("x", _env));
    }

    [Fact]
    public void DeleteWebFiles_DeletesMatchesAndCountsThem()
    {
        Make("wwwroot/cache/a.png");
        Make("wwwroot/cache/b.png");
        Make("wwwroot/cache/c.txt");
        // Only the two .png files match the pattern, so the count is 2 and c.txt is left.
        Assert.Equal(2, "/cache".DeleteWebFiles(_env, "*.png"));
        Assert.Equal(new[] { Web("cache/c.txt") }, Directory.GetFiles(Web("cache")));
    }

    [Fact]
    public void GetWebFolders_ListsEveryDepthSortedWithRoot()
    {
        Directory.CreateDirectory(Web("img/icons"));
        Directory.CreateDirectory(Web("css"));
        // With true, "/" itself comes first and folders at every depth follow, each ending in a
        // slash. Without it, only the folders below /img/ appear.
        Assert.Equal(new[] { "/", "/css/", "/img/", "/img/icons/" }, "/".GetWebFolders(_env, true));
        Assert.Equal(new[] { "/img/icons/" }, "/img/".GetWebFolders(_env));
    }

    [Fact]
    public void GetWebFiles_ListsEachOnceAndHonoursOptions()
    {
        Make("wwwroot/css/site.css");
        Make("wwwroot/css/.hidden");
        // site.css matches both patterns yet is listed once, and .hidden is left out unless
        // PathOptions.Hidden is passed.
        Assert.Equal(new[] { "site.css" }, "/css".GetWebFiles("*.css|*.*", _env));
        Assert.Equal(new[] { ".hidden", "site.css" }, "/css".GetWebFiles("*", _env, PathOptions.Hidden).Order());
        Assert.Equal(new[] { Web("css/site.css") }, "/css".GetWebFiles("*.css|*.*", _env, PathOptions.Path));
        Assert.Empty("/none".GetWebFiles("", _env));
    }

    [Fact]
    public async Task GetFolders_ListsEveryDepthWithOneSeparator()
    {
        Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
        var sep = Path.DirectorySeparatorChar;
        var root = $"{_root}{sep}";
        var expected = new[] { root, $"{root}a{sep}", $"{root}a{sep}b{sep}", $"{root}wwwroot{sep}" };
        // The doubled trailing separator in the input should come back as a single separator on
        // every entry.
        Assert.Equal(expected, await Storage.GetFolders($"{_root}{sep}{sep}", true));
    }

    [Fact]
    public async Task GetFiles_ListsEachOnceAndSkipsHidden()
    {
        Make("f/a.md");
        Make("f/.hidden");
        var folder = Path.Combine(_root, "f");
        Assert.Equal(new[] { "a.md" }, await Storage.GetFiles(folder, "*.md|*"));
        Assert.Equal(new[] { Path.Combine(folder, "a.md") }, await Storage.GetFiles(folder, "*.md", PathOptions.Path));
        Assert.Empty(await Storage.GetFiles(Path.Combine(_root, "none"), "*"));
    }

    [Fact]
    public async Task DirectoryCopy_ExcludesTopLevelAndKeepsTargetsWithoutOverwrite()
    {
        Make("src/skip.txt");
        Make("src/keep.txt", "new");
        Make("src/logs/a.txt");
        Make("src/sub/skip.txt");
        Make("src/sub/logs/b.txt");
        Make("dst/keep.txt", "old");
        var dst = Path.Combine(_root, "dst");

        // Exclusions apply at the top level only, so logs and skip.txt in src are skipped while
        // the same names under sub are copied. Passing false keeps the existing keep.txt.
        await Storage.DirectoryCopy(Path.Combine(_root, "src"), dst, false, new List<string> { "logs" }, new List<string> { "skip.txt" });

        Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "keep.txt")));
        Assert.False(File.Exists(Path.Combine(dst, "skip.txt")));
        Assert.False(Directory.Exists(Path.Combine(dst, "logs")));
        Assert.True(File.Exists(Path.Combine(dst, "sub", "skip.txt")));
        Assert.True(File.Exists(Path.Combine(dst, "sub", "logs", "b.txt")));

        // A missing source throws instead of producing an empty target.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Storage.DirectoryCopy(Path.Combine(_root, "none"), Path.Combine(_root, "made")));
    }

    [Fact]
    public async Task DirectoryGlobCopy_CopiesListedExtensionsAtEveryDepth()
    {
        Make("src/a.md");
        Make("src/a.txt");
        Make("src/sub/deep/b.md");
        Directory.CreateDirectory(Path.Combine(_root, "src", "empty"));
        var dst = Path.Combine(_root, "dst");

        // With true, subfolders are walked and only .md files are copied, but empty folders are
        // still recreated.
        await Storage.DirectoryGlobCopy(Path.Combine(_root, "src"), dst, true, new List<string> { ".md" });

        Assert.Equal(new[] { Path.Combine(dst, "a.md") }, Directory.GetFiles(dst));
        Assert.True(File.Exists(Path.Combine(dst, "sub", "deep", "b.md")));
        Assert.True(Directory.Exists(Path.Combine(dst, "empty")));
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Storage.DirectoryGlobCopy(Path.Combine(_root, "none"), dst));
    }

    [Fact]
    public async Task DirectoryPurge_EmptiesButKeepsFolder()
    {
        Make("p/a.txt");
        Make("p/sub/b.txt");
        var folder = Path.Combine(_root, "p");

        await Storage.DirectoryPurge(folder);
        // An empty path should do nothing and not throw.
        await Storage.DirectoryPurge("");

        Assert.True(Directory.Exists(folder));
        Assert.Empty(Directory.GetFileSystemEntries(folder));
    }

    [Fact]
    public void ConvertFilePathToKey_StripsSeparatorsColonsAndSpaces()
    {
        // Both separators, the colon and the space are removed, and "Halide-Key-" is put in front.
        Assert.Equal("Halide-Key-Cabc.txt", "C:/a b/c.txt".ConvertFilePathToKey());
    }

    [Fact]
    public void MakeCacheBuster_IsWriteTimeAndSizeOrFallback()
    {
        var file = Make("wwwroot/css/site.css", "abcdef");
        File.SetLastWriteTime(file, new DateTime(2026, 1, 2, 3, 4, 5));
        // The query string is ignored. The expected value is the write time set above, as digits
        // from year to second, followed by the file size, which is 6 for "abcdef".
        Assert.Equal("202601020304056", Storage.MakeCacheBuster("/css/site.css?v=9", _env));
        // A missing file gives back the fallback that was passed in.
        Assert.Equal("none", Storage.MakeCacheBuster("/css/missing.css", _env, "none"));
    }
}
