/*
 * Flags, combined with |, let file listings include hidden or system files or return full paths.
 */
namespace Halide;

[Flags]
public enum PathOptions : byte
{
    Path = 1 << 0, // 1
    Hidden = 1 << 1, // 2
    System = 1 << 2 // 4
}
