// Stand-in for the optional 3D-kits plug-in (assembly FMActionLink.Kits): only the index rebuild that the plug-in calls.
namespace FMActionLink.Kits;

public static class KitIndex
{
    /// <summary>Reads the game's kits folder and indexes its kit files (what lies under Leftovers is set aside).</summary>
    public static void Build()
    {
        string kits = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Sports Interactive", "Football Manager 26", "graphics", "kits");
        string sobras = Path.Combine(kits, "Leftovers") + Path.DirectorySeparatorChar;
        int quantos = Directory.Exists(kits)
            ? Directory.EnumerateFiles(kits, "*", SearchOption.AllDirectories).Count(a => !a.StartsWith(sobras, StringComparison.Ordinal))
            : 0;
        Console.WriteLine($"[Info   :Kits 3D] KitIndex: {quantos} kit files indexed");
    }
}
