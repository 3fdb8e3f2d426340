/*
 * Names a monitor by index and name; ToString gives the form "#0 Null Monitor".
 */
namespace Ixmeno.Windows;

public struct MonitorInfo
{
    public int MonitorIndex;
    public string Name;

    public MonitorInfo(int monitorIndex, string name)
    {
        MonitorIndex = monitorIndex;
        Name = name;
    }

    public override readonly string ToString()
    {
        return $"#{MonitorIndex} {Name}";
    }
}
