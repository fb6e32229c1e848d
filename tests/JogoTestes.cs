/*
 * Checks the plug-in's in-game UI through the Cenario fixture and the Motor helpers, which step
 * one frame or simulate a press on a visual element. Loading adds one club button and one batch
 * button. The club button must sit right after the screen's actions button and follow changes to
 * the shown club id. It opens a three-item menu that a second press or an outside press closes,
 * and it takes its label from the game's current language.
 */
using DorbeNo.InGame;
using Exemplo;
using Jogo;
using SI.Translation;
using UnityEngine.UIElements;
using Xunit;

namespace DorbeNo.Testes;

/// <summary>The plug-in as the game loads it: its buttons on the screens, the menu, the language, the site link.</summary>
public class JogoTestes
{
    [Fact]
    public void CarregarLigaOsDoisBotoes()
    {
        using var cenario = new Cenario();

        Assert.Single(UnityEngine.Object.FindObjectsOfType<BotaoClube>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BotaoLote>());
        Assert.Contains("FM Kits Hub 1.0.1 carregado", cenario.Log);
    }

    [Fact]
    public void BotaoDoClubeLogoAposAcoesESegueATrocaDeClube()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };

        VisualElement botao = cenario.Botao();
        VisualElement acoes = cenario.Achar("Actions")!;
        // The plug-in button must be the sibling immediately after ActionsButton inside Actions.
        Assert.Equal(acoes.hierarchy.IndexOf(cenario.Achar("ActionsButton")!) + 1, acoes.hierarchy.IndexOf(botao));
        Assert.Equal("Download Club Kits", cenario.Rotulo);

        ((TextElement)cenario.Achar("ClubId")!).text = "(ID: 201)";
        Motor.Quadro();
        cenario.Kit("201", "3D/home.kit", "flamengo");
        Assert.Equal("✓ 1 kit installed", cenario.Instalar());
        Assert.True(File.Exists(Path.Combine(cenario.Kits, "Brazil", "Flamengo", "3D", "home.kit")));
    }

    [Fact]
    public void MenuAbreComTresItensEFechaNoSegundoToqueOuFora()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };

        Motor.Pressionar(cenario.Botao());
        VisualElement menu = cenario.Achar("DorbeNoMenu")!;
        Assert.Equal(new[] { "DorbeNoMenuKits3D", "DorbeNoMenuKits2D", "DorbeNoMenuAmbos" },
            Enumerable.Range(0, menu.hierarchy.childCount).Select(i => menu.hierarchy[i].name));

        // A second press on the button closes the menu. Pressing the overlay layer outside the
        // menu closes it too.
        Motor.Pressionar(cenario.Botao());
        Assert.Null(cenario.Achar("DorbeNoMenuCamada"));

        Motor.Pressionar(cenario.Botao());
        Motor.Pressionar(cenario.Achar("DorbeNoMenuCamada")!);
        Assert.Null(cenario.Achar("DorbeNoMenuCamada"));
    }

    /// <summary>
    /// Portuguese language names and the pt-BR code give Portuguese text; any other language,
    /// including unknown ones, falls back to English.
    /// </summary>
    [Theory]
    [InlineData("Português", "Baixar Kits do Clube")]
    [InlineData("pt-BR", "Baixar Kits do Clube")]
    [InlineData("Português (Brasil)", "Baixar Kits do Clube")]
    [InlineData("British English", "Download Club Kits")]
    [InlineData("Klingon", "Download Club Kits")]
    public void IdiomaDoJogoTrocaOsTextos(string idioma, string rotulo)
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Botao();

        TranslationManager.CurrentLanguage = idioma;
        cenario.Ate(() => cenario.Rotulo == rotulo);
    }

    [Fact]
    public void LinkDoSiteNaoAbreOMenu()
    {
        using var cenario = new Cenario { Documento = Telas.Clube("101") };
        cenario.Botao();

        // Pressing the link element opens the site, and the press must not also reach the button
        // and open the menu.
        Motor.Pressionar(cenario.Achar("DorbeNoLink")!);

        Assert.Null(cenario.Achar("DorbeNoMenuCamada"));
        Assert.Contains("OpenURL https://dorbeno.example", cenario.Log);
    }
}
