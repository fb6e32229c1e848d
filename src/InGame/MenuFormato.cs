using UnityEngine;
using UnityEngine.UIElements;

namespace DorbeNo.InGame;

/// <summary>
/// O menu aberto pela seta do botão principal.
///
/// Desenhado na hora e solto na árvore visual do FM, do mesmo jeito que a Marca faz.
///
/// <br/><br/>
/// O <see cref="ClassesBotao"/> e o <see cref="ClassesTexto"/> são classes do tema do FM
/// e fazem o item parecer nativo. O <see cref="Fundo"/> a gente pinta por cima.
/// <br/><br/>
/// A camada é que recebe os eventos: ela toma o clique fora para fechar o menu.
/// </summary>
internal static class MenuFormato
{
    static readonly string[] ClassesTexto = ["sitext", "body-regular-14px-regular", "global-text-primary"];
    static VisualElement? _camada;
    static System.Action<Formato>? _escolheu;
    static VisualElement? _dono;

    /// <summary>
    /// Open only while the layer still hangs in a live panel; a layer cut off with its tree counts
    /// as closed.
    /// </summary>
    public static bool Aberto => _camada is { panel: not null };

    /// <summary>
    /// Abre logo abaixo do botão, alinhado à esquerda dele.
    /// </summary>
    public static void Abrir(VisualElement botao, System.Action<Formato> escolheu)
    {
        // Only one menu at a time: any earlier layer and callback are dropped first.
        Fechar();

        // A button not yet attached to a panel has no tree to float the menu over, so nothing
        // opens.
        VisualElement? raiz = botao.panel?.visualTree;
        if (raiz is null)
            return;

        // Stored only after the panel check, so a failed open leaves no callback or owner behind.
        _escolheu = escolheu;
        _dono = botao;

        // Full-screen transparent layer on top of the tree: it receives every press outside the
        // menu.
        var camada = new VisualElement { name = "DorbeNoMenuCamada" };
        camada.style.position = Position.Absolute;
        camada.style.left = 0;
        camada.style.top = 0;
        camada.style.right = 0;
        camada.style.bottom = 0;
        camada.RegisterCallback<PointerDownEvent>(CliqueFora);

        var menu = new VisualElement { name = "DorbeNoMenu" };
        Rect bounds = botao.worldBound;
        menu.style.position = Position.Absolute;
        // worldBound is in panel coordinates, which match the root the layer fills, so the menu
        // lands 3 below the button.
        menu.style.left = bounds.xMin;
        menu.style.top = bounds.yMax + 3;
        // At least as wide as the button, so the menu never looks narrower than what opened it.
        menu.style.minWidth = bounds.width;
        menu.style.flexDirection = FlexDirection.Column;
        menu.style.backgroundColor = Fundo;
        Borda1(menu, Borda);
        Cantos(menu, 6);
        menu.style.paddingTop = menu.style.paddingBottom = 2;
        menu.style.paddingLeft = menu.style.paddingRight = 2;

        Textos t = Textos.Atual;
        menu.Add(Item("3D", t.Formato3D, Formato.Kits3D));
        menu.Add(Item("2D", t.Formato2D, Formato.Kits2D));
        menu.Add(Item("3D+2D", t.FormatoAmbos, Formato.Ambos));

        camada.Add(menu);
        raiz.Add(camada);
        _camada = camada;
    }

    static readonly Color Fundo = new(0.043f, 0.043f, 0.043f, 0.98f);
    static readonly Color Preto = new(0x00 / 255f, 0x00 / 255f, 0x00 / 255f);
    static readonly Color Transparente = new(0x00 / 255f, 0x00 / 255f, 0x00 / 255f, 0x00 / 255f);
    static readonly Color Borda = new(0x3A / 255f, 0x3A / 255f, 0x3A / 255f);
    static readonly Color Texto = new(0xF4 / 255f, 0xF4 / 255f, 0xF0 / 255f);
    static readonly Color Amarelo = new(0xFF / 255f, 0xD4 / 255f, 0x00 / 255f);
    static readonly Color RealceFundo = new(0x1F / 255f, 0x1A / 255f, 0x00 / 255f);
    static readonly string[] ClassesBotao = [
        "row-direction-normal",
        "buttons-button-primary-default",
        "navigatable-no-cursor",
    ];

    public static void Fechar()
    {
        _camada?.RemoveFromHierarchy();
        _camada = null;
        _escolheu = null;
        _dono = null;
    }

    /// <summary>
    /// Rede para a árvore do botão ser trocada (o FM descarrega a tela sozinho):
    /// a camada sairia pendurada numa árvore morta.
    /// </summary>
    public static void FecharSeSumiu()
    {
        // Also closes when the owner is gone, so a stale callback can never fire on a dead screen.
        if (_camada is not null && (_dono is null || _dono.panel is null))
            Fechar();
    }

    static VisualElement Item(string etiqueta, string texto, Formato formato)
    {
        // Element name takes the enum name, such as "DorbeNoMenuKits3D".
        var item = new VisualElement { name = "DorbeNoMenu" + formato };

        // O item pega as classes do tema dos botões do FM.
        foreach (string classe in ClassesBotao)
            item.AddToClassList(classe);

        item.style.flexDirection = FlexDirection.Row;
        item.style.alignItems = Align.Center;
        item.style.marginTop = item.style.marginBottom = 0;
        item.style.marginLeft = item.style.marginRight = 0;
        item.style.height = 20;

        // Altura mínima e padding vertical zerados: o que sobrar viria do tema do FM.
        item.style.minHeight = 0;
        item.style.paddingTop = item.style.paddingBottom = 0;
        item.style.paddingLeft = item.style.paddingRight = 10;

        // O mesmo degradê da Marca.
        Texture2D? fade = Marca.Fade();
        if (fade is not null)
            item.style.backgroundImage = new StyleBackground(fade);

        var rotulo = new Label(texto);
        rotulo.pickingMode = PickingMode.Ignore;

        // Mesma fonte e cor dos textos do tema do FM.
        foreach (string classe in ClassesTexto)
            rotulo.AddToClassList(classe);

        rotulo.style.color = Amarelo;
        rotulo.style.fontSize = 11;
        rotulo.style.marginTop = rotulo.style.marginBottom = 0;
        item.Add(rotulo);

        item.RegisterCallback<PointerEnterEvent>(
            e =>
            {
                rotulo.style.color = Texto;
            });
        item.RegisterCallback<PointerLeaveEvent>(
            e =>
            {
                rotulo.style.color = Amarelo;
            });

        // Pressing an item must not reach the layer underneath, which would only close the menu.
        item.RegisterCallback<PointerDownEvent>(
            e =>
            {
                e.StopPropagation();
                // Callback copied first because Fechar clears it; calling after closing lets the
                // chooser open a new menu.
                System.Action<Formato>? devolver = _escolheu;
                Fechar();
                devolver?.Invoke(formato);
            });

        return item;
    }

    static void Borda1(VisualElement e, Color cor)
    {
        e.style.borderTopWidth = e.style.borderBottomWidth = 1f;
        e.style.borderLeftWidth = e.style.borderRightWidth = 1f;
        e.style.borderTopColor = e.style.borderBottomColor = cor;
        e.style.borderLeftColor = e.style.borderRightColor = cor;
    }

    static void Cantos(VisualElement e, float raio)
    {
        e.style.borderTopLeftRadius = e.style.borderTopRightRadius = raio;
        e.style.borderBottomLeftRadius = e.style.borderBottomRightRadius = raio;
    }

    static void CliqueFora(PointerDownEvent evento)
    {
        // Stopped so a click outside only closes the menu instead of also hitting the screen
        // below.
        evento.StopPropagation();
        Fechar();
    }
}
