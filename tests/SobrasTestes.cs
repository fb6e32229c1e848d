/*
 * Unit tests for the leftovers helpers, the path containment check and the hash-checked download.
 * Each test runs against a fresh temporary graphics folder whose kits root holds one club folder.
 * The operations log points inside Leftovers, so tests can read what each move recorded, and
 * Dispose deletes the whole temporary tree.
 */
using FmKits.Download;
using FmKits.Organizacao;
using Xunit;

namespace DorbeNo.Testes;

public class SobrasTestes : IDisposable
{
    private readonly string _graphics = Path.Combine(Path.GetTempPath(), "dorbeno-" + Guid.NewGuid().ToString("N"), "graphics");
    private string Kits => Layout.PastaKits(_graphics);

    public SobrasTestes()
    {
        Directory.CreateDirectory(Path.Combine(Kits, "England", "Arsenal"));
        // LogOperacoes.Arquivo is static, so each test instance points it at its own temporary
        // folder.
        LogOperacoes.Arquivo = Path.Combine(Layout.PastaLeftovers(Kits), "operations.log");
    }

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(_graphics)!, true);

    [Fact]
    public void SubstituidoVaiParaReplacedComCaminhoENomeLivre()
    {
        string arquivo = Path.Combine(Kits, "England", "Arsenal", "home.png");
        string ocupado = Path.Combine(Layout.PastaLeftovers(Kits), "Replaced", "England", "Arsenal", "home.png");
        Directory.CreateDirectory(Path.GetDirectoryName(ocupado)!);
        // The plain name is already taken in Replaced, so the moved file must get the next free
        // numbered name.
        File.WriteAllText(ocupado, "antigo");
        File.WriteAllText(arquivo, "novo");

        string? destino = Sobras.GuardarSubstituido(Kits, arquivo);

        Assert.Equal(Path.Combine(Path.GetDirectoryName(ocupado)!, "home (2).png"), destino);
        Assert.Equal("novo", File.ReadAllText(destino!));
        Assert.False(File.Exists(arquivo));
        Assert.Contains("replaced by a newer version", File.ReadAllText(LogOperacoes.Arquivo!));
    }

    [Fact]
    public void XmlAntigoVaiParaOldXml()
    {
        string xml = Path.Combine(Kits, "England", "Arsenal", "config.xml");
        File.WriteAllText(xml, "<record/>");

        string? destino = Sobras.GuardarXmlAntigo(xml);

        Assert.Equal(Path.Combine(Layout.PastaLeftovers(Kits), "Old XML", "kits", "England", "Arsenal", "config.old.xml"), destino);
        string log = File.ReadAllText(LogOperacoes.Arquivo!);
        Assert.Contains("created folder", log);
        Assert.Contains("config.xml about to be replaced", log);
    }

    [Fact]
    public void DentroRecusaIrmaComOMesmoPrefixo()
    {
        Assert.True(Layout.Dentro(Path.Combine(Kits, "England"), Kits));
        // A sibling whose path merely starts with the kits path must not count as inside it.
        Assert.False(Layout.Dentro(Kits + "2", Kits));
    }

    [Fact]
    public async Task DownloadRecusaHashDiferente()
    {
        using var http = new HttpClient(new Resposta("conteudo"u8.ToArray()));
        // The length 8 matches the body "conteudo" and only the expected hash differs, so the
        // downloader must throw on the hash check.
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            Baixador.BaixarAsync(http, "http://127.0.0.1:1/k.png", 8, new string('0', 64), CancellationToken.None));
    }

    private sealed class Resposta(byte[] corpo) : HttpMessageHandler
    {
        /// <summary>
        /// Every request gets a success response with the fixed body, so no network is used.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage pedido, CancellationToken token) =>
            Task.FromResult(new HttpResponseMessage { Content = new ByteArrayContent(corpo) });
    }
}
