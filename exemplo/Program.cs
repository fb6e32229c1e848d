// Plays the game's part for the plug-in: makes the game's objects, loads the plug-in as BepInEx does, shows the screen
// that the command line names, and presses the plug-in's button and menu as the user would.
//   clube <id> <3d|2d|ambos> | liga <3d|2d|ambos> <id>... | pais <3d|2d|ambos> <id>...   [--idioma <name>] [--segundos <n>]
using System.Diagnostics;
using DorbeNo.InGame;
using Exemplo;
using Jogo;
using SI.Core;
using UnityEngine.UIElements;

string? Opcao(string nome) => Array.IndexOf(args, nome) is int i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
var palavras = args.TakeWhile(a => !a.StartsWith("--")).ToList();
double segundos = double.Parse(Opcao("--segundos") ?? "0", System.Globalization.CultureInfo.InvariantCulture);

Telas.IniciarJogo(Opcao("--idioma") ?? "English");
new Plugin().Load();

UIDocument documento = palavras[0] switch
{
    "clube" => Telas.Clube(palavras[1]),
    "liga" => Telas.Liga(palavras.Skip(2)),
    "pais" => Telas.Pais(palavras.Skip(2)),
    _ => throw new ArgumentException("clube <id> <3d|2d|ambos> | liga <3d|2d|ambos> <id>... | pais <3d|2d|ambos> <id>..."),
};
string item = "DorbeNoMenu" + (palavras[0] == "clube" ? palavras[2] : palavras[1]).ToLowerInvariant() switch
{
    "3d" => "Kits3D",
    "2d" => "Kits2D",
    _ => "Ambos",
};

// About 60 frames a second, acting as the user, until the label shows a result (and the time asked for has passed).
var relogio = Stopwatch.StartNew();
VisualElement? botao = null;
TextElement? rotulo = null;
string? ultimo = null, inicial = null, final = null;
bool escolheu = false;
while (final == null || relogio.Elapsed.TotalSeconds < segundos)
{
    Motor.Quadro();
    if (botao == null && Telas.Achar(documento.rootVisualElement, e => e.name is "dorbeno-baixar" or "dorbeno-lote") is { } achado)
    {
        botao = achado;
        Console.WriteLine(Telas.Arvore(documento.rootVisualElement));
        rotulo = (TextElement)Telas.Achar(botao, e => e is Label)!;
        inicial = rotulo.text;
        Motor.Pressionar(botao);
    }
    else if (botao != null && !escolheu && Telas.Achar(documento.rootVisualElement.panel!.visualTree, e => e.name == item) is { } opcao)
    {
        Motor.Pressionar(opcao);
        escolheu = true;
    }
    if (rotulo != null && rotulo.text != ultimo)
    {
        ultimo = rotulo.text;
        Console.WriteLine($"label: {ultimo}");
        // A question asks to confirm; a text without "…" after the start is the result.
        if (escolheu && final == null && ultimo.Contains('?'))
            Motor.Pressionar(botao!);
        else if (escolheu && final == null && ultimo != inicial && !ultimo.Contains('…'))
            final = ultimo;
    }
    Thread.Sleep(16);
}

Console.WriteLine($"result: {final}");
string kits = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Sports Interactive", "Football Manager 26", "graphics", "kits");
if (Directory.Exists(kits))
    foreach (string arquivo in Directory.GetFiles(kits, "*", SearchOption.AllDirectories).Order())
        Console.WriteLine($"kits/{Path.GetRelativePath(kits, arquivo)}");
Console.WriteLine($"resource map: {UnityEngine.Object.FindObjectOfType<ResourcesSubsystem>()!.m_resourceMap.Count} entries");
