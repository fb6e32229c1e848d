using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DorbeNo.InGame;
using Exemplo;
using Jogo;
using KitsHub;
using SI.Translation;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeNo.Testes;

/// <summary>
/// The game with the plug-in loaded, the kits site stand-in on a free port with data the test writes, and a
/// Documents folder of its own. The game's objects are made once; the plug-in is loaded anew for each test.
/// </summary>
public sealed class Cenario : IDisposable
{
    public const string Clubes = """{"paises": ["Inglaterra", "Brasil"], "clubes": {"101": ["Arsenal", 0], "102": ["Chelsea", 0], "201": ["Flamengo", 1]}}""";

    private static readonly StringWriter Texto = new();
    private static readonly TextWriter Saida = TextWriter.Synchronized(Texto);
    private readonly int _inicioLog;
    private Servidor? _site;

    static Cenario()
    {
        Console.SetOut(Saida);
        Telas.IniciarJogo("English");
    }

    public Cenario(bool comGraphics = true)
    {
        Directory.CreateDirectory(Path.Combine(Dados, "kits"));
        File.WriteAllText(Path.Combine(Dados, "clubs-lite.json"), Clubes);
        if (comGraphics)
            Directory.CreateDirectory(Kits);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Pasta, "docs"));
        Ligar();

        File.Delete(Path.Combine(Instalador.PastaPrograma, "clubs-lite-plugin.json"));
        EsquecerLista();

        foreach (UnityEngine.MonoBehaviour componente in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            UnityEngine.Object.Destroy(componente);
        TranslationManager.CurrentLanguage = "English";
        _inicioLog = Log.Length;
        new Plugin().Load();
        Motor.Quadro();
        // A press within a second of one on the site link is taken as the link's.
        Ate(() => !Marca.CliqueNoLink());
    }

    public string Pasta { get; } = Path.Combine(Path.GetTempPath(), "dorbeno-" + Guid.NewGuid().ToString("N"));
    public string Dados => Path.Combine(Pasta, "site");
    public string Kits => Path.Combine(Pasta, "docs", "Sports Interactive", "Football Manager 26", "graphics", "kits");
    public UIDocument? Documento { get; set; }

    public string Log
    {
        get
        {
            lock (Saida)
                return Texto.ToString()[_inicioLog..];
        }
    }

    /// <summary>Starts the site stand-in on a free port, and points the plug-in's settings at it.</summary>
    public void Ligar()
    {
        var livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        _site = Servidor.Iniciar(Dados, porta);
        Environment.SetEnvironmentVariable("DORBENO_API_BASE", _site.Endereco);
        Environment.SetEnvironmentVariable("DORBENO_PLUGIN_UPDATE_BASE", _site.Endereco + "plugin/");
    }

    public void Desligar() => _site?.Dispose();

    /// <summary>The plug-in forgets the club list it holds in memory, as on the game's next start.</summary>
    public static void EsquecerLista() =>
        typeof(Organizacao).GetField("_pastas", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

    /// <summary>A kit file of a club on the site, at its folder inside the club folder.</summary>
    public string Kit(string clube, string caminho, string conteudo)
    {
        string arquivo = Path.Combine(Dados, "kits", clube, caminho);
        Directory.CreateDirectory(Path.GetDirectoryName(arquivo)!);
        File.WriteAllText(arquivo, conteudo);
        return arquivo;
    }

    /// <summary>Runs frames until the condition holds.</summary>
    public void Ate(Func<bool> condicao, double segundos = 30)
    {
        DateTime fim = DateTime.UtcNow.AddSeconds(segundos);
        while (!condicao())
        {
            Assert.True(DateTime.UtcNow < fim, "the game waited in vain:\n" + Log);
            Motor.Quadro();
            Thread.Sleep(10);
        }
    }

    public VisualElement? Achar(string nome) => Telas.Achar(Documento!.rootVisualElement.panel!.visualTree, e => e.name == nome);

    public VisualElement Botao()
    {
        Ate(() => Achar("dorbeno-baixar") != null || Achar("dorbeno-lote") != null);
        return Achar("dorbeno-baixar") ?? Achar("dorbeno-lote")!;
    }

    public string Rotulo => ((TextElement)Telas.Achar(Botao(), e => e is Label)!).text;

    /// <summary>Every text the label showed while installing.</summary>
    public List<string> Rotulos { get; } = new();

    /// <summary>Presses the button and the format, confirms when asked to (else returns the question), and returns the
    /// result on the label.</summary>
    public string Instalar(string formato = "Kits3D", bool confirmar = true)
    {
        string inicial = Rotulo;
        Motor.Pressionar(Botao());
        Ate(() => Achar("DorbeNoMenu" + formato) != null);
        Motor.Pressionar(Achar("DorbeNoMenu" + formato)!);
        string texto = inicial;
        Ate(() =>
        {
            texto = Rotulo;
            if (Rotulos.LastOrDefault() != texto)
                Rotulos.Add(texto);
            if (texto.Contains('?') && confirmar)
                Motor.Pressionar(Botao());
            return texto != inicial && !texto.Contains('…') && (!texto.Contains('?') || !confirmar);
        });
        return texto;
    }

    public void Dispose()
    {
        if (Documento != null)
            UnityEngine.Object.Destroy(Documento);
        Desligar();
        Directory.Delete(Pasta, true);
    }
}
