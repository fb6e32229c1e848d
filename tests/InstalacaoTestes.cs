/*
 * Drives the kit installer end to end through the Cenario fixture, which registers hub kits per
 * club id with Kit, sets the game screen, and runs Instalar to get the final status message. Each
 * test seeds kits, then checks the returned message, the files under the game's kits folder, and
 * the log. Club ids resolve to country and club folders through the hub's club list, which is also
 * saved as a JSON file in the program folder. EsquecerLista drops the in-memory copy so the next
 * install must use that file or the network.
 */
using DorbeNo.InGame;
using Exemplo;
using SI.Core;
using Xunit;

namespace DorbeNo.Testes;

/// <summary>Installing kits: a club's, a league's, a nation's; sorting, leftovers, the club list and the failures.</summary>
public class InstalacaoTestes
{
    [Fact]
    public void KitsDoClubeNaPastaDoClubeComRecarga()
    {
        // Club screen for id 101; the assertions below show this id resolves to the England folder
        // and its club folder.
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Kit("101", "3D/home.kit", "casa");
        cenario.Kit("101", "3D/away.kit", "fora");
        // Only the two 3D files count. A plain club install takes the 3D format, so the 2D svg is
        // neither counted in "2 kits" nor written, as the missing 2D folder shows.
        cenario.Kit("101", "2D/home.svg", "2d");
        var recursos = UnityEngine.Object.FindObjectOfType<ResourcesSubsystem>()!;
        var paineis = UnityEngine.Object.FindObjectOfType<PanelManager>()!;
        // The reload count is taken before the install, so the later check proves exactly one
        // panel reload per install.
        int recargas = paineis.Recargas;

        Assert.Equal("✓ 2 kits installed", cenario.Instalar());

        string clube = Path.Combine(cenario.Kits, "England", "Arsenal");
        Assert.Equal("casa", File.ReadAllText(Path.Combine(clube, "3D", "home.kit")));
        Assert.Equal("fora", File.ReadAllText(Path.Combine(clube, "3D", "away.kit")));
        Assert.False(Directory.Exists(Path.Combine(clube, "2D")));
        // Writing the file is not enough: the game's resource map must also point at the new path.
        Assert.Contains(Path.Combine(clube, "3D", "home.kit"), recursos.m_resourceMap.Values);
        Assert.Equal(recargas + 1, paineis.Recargas);
        Assert.Contains("KitIndex: 2 kit files indexed", cenario.Log);
        Assert.True(File.Exists(Path.Combine(Instalador.PastaPrograma, "clubs-lite-plugin.json")));

        // A second run against identical hub content writes nothing and reports up to date instead
        // of reinstalling.
        Assert.Equal("✓ Kits already up to date", cenario.Instalar());
    }

    [Fact]
    public void SemPastaGraphicsOuSemKits()
    {
        // comGraphics: false builds the game without its graphics folder, so there is no kits root
        // to install into; club 102 has no registered kits.
        using (var cenario = new Cenario(comGraphics: false) { Documento = Telas.Clube("101") })
            Assert.Equal("Kits folder not found", cenario.Instalar());
        using (var cenario = new Cenario { Documento = Telas.Clube("102") })
            Assert.Equal("No kits for this club on the Hub", cenario.Instalar());
    }

    [Fact]
    public void ListaDoCacheComOSiteForaELSemCacheNada()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Kit("101", "3D/home.kit", "casa");
        Assert.Equal("✓ 1 kit installed", cenario.Instalar());
        // Desligar takes the hub offline, after the first install has already saved the club list
        // file.
        cenario.Desligar();

        // With the in-memory list dropped and the site down, the saved file still supplies the
        // list, so the failure is about reaching the hub rather than about the list.
        Cenario.EsquecerLista();
        Assert.Equal("Can't reach FM Kits Hub", cenario.Instalar());

        Cenario.EsquecerLista();
        // Removing the saved file as well leaves no source for the list, which gives a different
        // message.
        File.Delete(Path.Combine(Instalador.PastaPrograma, "clubs-lite-plugin.json"));
        Assert.Equal("FM Kits Hub club list unavailable", cenario.Instalar());
    }

    [Fact]
    public void LigaConfirmaEBaixa()
    {
        // League screen with two club ids; league installs ask for confirmation first, which
        // Instalar gives by default.
        using var cenario = new Cenario { Documento = Telas.Liga(["101", "201"]) };
        cenario.Kit("101", "3D/home.kit", "a");
        cenario.Kit("201", "3D/home.kit", "b");
        cenario.Kit("201", "3D/away.kit", "c");

        Assert.Equal("✓ 3 kits installed", cenario.Instalar());

        // Both teams on the screen must resolve to club ids before the download plan is built.
        Assert.Contains("dados do jogo: 2 clubes de 2 times identificados", cenario.Log);
        // The prompt sums kits and clubs across the league; three one-letter files still show as 1
        // KB.
        Assert.Contains("Download 3 kits from 2 clubs (1 KB)? Click to confirm", cenario.Rotulos);
        Assert.True(File.Exists(Path.Combine(cenario.Kits, "Brazil", "Flamengo", "3D", "away.kit")));
    }

    [Fact]
    public void LigaSemConfirmarNaoBaixa()
    {
        using var cenario = new Cenario { Documento = Telas.Liga(["101"]) };
        cenario.Kit("101", "3D/home.kit", "a");

        // With confirmar: false the prompt stays as the result and nothing is downloaded; the
        // label then returns to its idle text on its own.
        Assert.Equal("Download 1 kit from 1 club (1 KB)? Click to confirm", cenario.Instalar(confirmar: false));
        cenario.Ate(() => cenario.Rotulo == "Download League Kits");

        Assert.False(Directory.Exists(Path.Combine(cenario.Kits, "England")));
    }

    [Fact]
    public void PaisPelasDivisoes()
    {
        // Nation screen; the log line below shows its clubs are gathered by summing the teams of
        // its divisions.
        using var cenario = new Cenario { Documento = Telas.Pais(["101", "201"]) };
        cenario.Kit("101", "2D/home.svg", "a");
        cenario.Kit("201", "2D/home.svg", "b");

        // Ambos picks both formats from the menu, which is what lets the 2D svg files install
        // here.
        Assert.Equal("✓ 2 kits installed", cenario.Instalar("Ambos"));

        Assert.Contains("somando os times de 'DivisionList'", cenario.Log);
        Assert.True(File.Exists(Path.Combine(cenario.Kits, "Brazil", "Flamengo", "2D", "home.svg")));
    }

    [Fact]
    public void KitEmOutraPastaVaiParaADoClube()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Kit("101", "3D/home.kit", "casa");
        // A copy of the hub kit sits in an unrelated folder under the kits root, with the same
        // content as the hub file.
        string solto = Path.Combine(cenario.Kits, "Antigos", "home.kit");
        Directory.CreateDirectory(Path.GetDirectoryName(solto)!);
        File.WriteAllText(solto, "casa");

        // When the only work is moving such a file into its club folder, the result says sorted
        // rather than installed.
        Assert.Equal("✓ Kits sorted into folders", cenario.Instalar());

        Assert.False(File.Exists(solto));
        Assert.True(File.Exists(Path.Combine(cenario.Kits, "England", "Arsenal", "3D", "home.kit")));
    }

    [Fact]
    public void SubstituidoEXmlAntigoFicamEmLeftovers()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Kit("101", "3D/home.kit", "nova");
        cenario.Kit("101", "3D/config.xml", "<novo/>");
        // Older copies already sit in the club folder, so the install must move them aside before
        // writing the new ones.
        string pasta = Path.Combine(cenario.Kits, "England", "Arsenal", "3D");
        Directory.CreateDirectory(pasta);
        File.WriteAllText(Path.Combine(pasta, "home.kit"), "velha");
        File.WriteAllText(Path.Combine(pasta, "config.xml"), "<velho/>");

        Assert.Equal("✓ 2 kits installed", cenario.Instalar());

        string sobras = Path.Combine(cenario.Kits, "Leftovers");
        // A replaced kit keeps its relative path under Leftovers/Replaced; an old XML goes under
        // Old XML/kits with ".old" inserted before the extension.
        Assert.Equal("velha", File.ReadAllText(Path.Combine(sobras, "Replaced", "England", "Arsenal", "3D", "home.kit")));
        Assert.Equal("<velho/>", File.ReadAllText(Path.Combine(sobras, "Old XML", "kits", "England", "Arsenal", "3D", "config.old.xml")));
        Assert.Equal("nova", File.ReadAllText(Path.Combine(pasta, "home.kit")));
    }

    [Fact]
    public async Task LoteCanceladoAposOPrimeiroKitOuComFalha()
    {
        // No screen document is set: this test calls PrepararAsync and ExecutarAsync directly with
        // explicit club ids and the 3D format.
        using var cenario = new Cenario();
        cenario.Kit("101", "3D/home.kit", "a");
        string segundo = cenario.Kit("201", "3D/home.kit", "b");

        using var cancelar = new CancellationTokenSource();
        // The progress callback cancels when the second download starts, so exactly one kit has
        // been written, and the result reports it in both the message and KitsGravados.
        Resultado r = await Instalador.ExecutarAsync(await Instalador.PrepararAsync(["101", "201"], Formato.Kits3D),
            m => { if (m.StartsWith("Downloading 2/")) cancelar.Cancel(); }, cancelar.Token);
        Assert.Equal(("Cancelled (1 kit installed)", 1), (r.Mensagem, r.KitsGravados));

        // The plan is built while the hub file still exists. Deleting the file then makes its
        // download fail inside ExecutarAsync, which counts the failure instead of throwing.
        Plano plano = await Instalador.PrepararAsync(["201"], Formato.Kits3D);
        File.Delete(segundo);
        r = await Instalador.ExecutarAsync(plano, _ => { }, CancellationToken.None);
        Assert.Equal("1 of 1 failed", r.Mensagem);
    }
}
