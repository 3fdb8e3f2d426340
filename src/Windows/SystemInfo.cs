/*
 * Holds a fixed snapshot of OS, CPU, memory and video adapter details, passed in whole through the
 * constructor, and formats it as five lines of text.
 */
using System.Text;
using Ixmeno.Geometry;

namespace Ixmeno.Windows;

public class SystemInfo
{
    public string OSName { get; }
    public string OSArchitecture { get; }
    public string OSVersion { get; }

    public string CPUName { get; }

    public int LogicalCores { get; }
    public int PhysicalCores { get; }
    /// <summary>
    /// SystemRAM and VideoAdapterRAM are divided by 1024 * 1024 in ToString and labelled MB, so
    /// they are taken as byte counts.
    /// </summary>
    public ulong SystemRAM { get; }

    public string VideoAdapterName { get; }
    public ulong VideoAdapterRAM { get; }

    public string? VideoAdapterVersion { get; }
    public DateTime? VideoAdapterDate { get; }

    public SystemInfo(
        string osName,
        string osArchitecture,
        string osVersion,
        string cpuName,
        int logicalCores,
        int physicalCores,
        ulong systemRam,
        string videoAdapterName,
        ulong videoAdapterRam,
        string? videoAdapterVersion,
        DateTime? videoAdapterDate)
    {
        OSName = osName;
        OSArchitecture = osArchitecture;
        OSVersion = osVersion;

        CPUName = cpuName;

        LogicalCores = logicalCores;
        PhysicalCores = physicalCores;

        SystemRAM = systemRam;

        VideoAdapterName = videoAdapterName;
        VideoAdapterRAM = videoAdapterRam;

        VideoAdapterVersion = videoAdapterVersion;
        VideoAdapterDate = videoAdapterDate;
    }

    public override string ToString()
    {
        var b = new StringBuilder();
        b.AppendLine($"{OSName} {OSArchitecture} {OSVersion}");

        b.AppendLine($"{CPUName} ({LogicalCores} logical / {PhysicalCores} physical cores)");

        // One decimal place is shown, so 8589934592 prints as 8192.0 MB.
        b.AppendLine($"{SystemRAM / (1024 * 1024.0):.0} MB RAM");

        // A null version leaves empty parentheses, while a null date prints "unknown"; the date
        // format follows the current culture.
        b.AppendLine($"{VideoAdapterName} ({VideoAdapterVersion}) ({VideoAdapterDate?.ToShortDateString() ?? "unknown"})");
        b.AppendLine($"{VideoAdapterRAM / (1024 * 1024.0):.0} MB VRAM");
        return b.ToString();
    }
}
