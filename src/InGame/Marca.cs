using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

namespace DorbeNo.InGame;

/// <summary>
/// A assinatura fica num lugar só, para que todo botão continue com o mesmo visual.
///
/// <br/><br/>
/// Três elementos no botão: o fade, a logo e o "powered by dorbeno.example",
/// com o rótulo e a assinatura empilhados.
/// </summary>
internal static class Marca
{
    public const string Assinatura = "powered by dorbeno.example";

    static readonly Color Amarelo = new(0xFF / 255f, 0xD4 / 255f, 0x00 / 255f);
    static readonly Color Cinza = new(0xA6 / 255f, 0xA6 / 255f, 0x9E / 255f);

    static Texture2D? _logo;
    static Texture2D? _fade;

    /// <summary>
    /// Starts at -10 so CliqueNoLink is false until the link is first clicked.
    /// </summary>
    static float _cliqueNoLink = -10f;

    /// <summary>
    /// Se o clique acabou de ser no link do site: o botão usa isso para o selo
    /// não abrir o próprio menu junto com o site.
    /// </summary>
    public static bool CliqueNoLink() => Time.realtimeSinceStartup - _cliqueNoLink < 1f;

    /// <summary>
    /// Marca o botão. Chame uma vez ao criar, não a cada frame.
    /// Devolve o botão.
    /// </summary>
    public static VisualElement Aplicar(Button botao, Label rotulo)
    {
        botao.style.flexDirection = FlexDirection.Row;
        botao.style.alignItems = Align.Center;
        // Hidden overflow clips the logo, which is pushed 2 past the right edge and 4 above the
        // top.
        botao.style.overflow = Overflow.Hidden;
        // Right padding of 34 matches the logo width, keeping the text clear of the logo in the
        // corner.
        botao.style.paddingRight = 34;

        Texture2D? fade = Fade();
        if (fade is not null)
            botao.style.backgroundImage = new StyleBackground(fade);

        rotulo.style.color = new StyleColor(Amarelo);
        rotulo.style.marginRight = 0f;

        Texture2D? logo = Logo();
        if (logo is not null)
        {
            var imagem = new Image
            {
                name = "DorbeNoLogo",
                image = logo,
            };
            // Ignore picking on the decoration so clicks fall through to the button.
            imagem.pickingMode = PickingMode.Ignore;
            imagem.style.position = Position.Absolute;
            imagem.style.width = 34;
            imagem.style.height = 34;
            // Embutida no canto direito, com 18% de alfa para não ofuscar o texto.
            imagem.style.right = -2;
            imagem.style.top = -4;
            imagem.style.opacity = 0.18f;
            botao.Add(imagem);
        }

        // Texto e assinatura empilhados: um ao lado do outro, o botão não cabe na barra nativa.
        var textos = new VisualElement { name = "DorbeNoTextos" };
        textos.pickingMode = PickingMode.Ignore;
        textos.style.flexDirection = FlexDirection.Column;
        textos.style.alignItems = Align.FlexStart;

        // The label is moved into the column; it must leave its current parent before being added
        // again.
        rotulo.RemoveFromHierarchy();
        textos.Add(rotulo);

        var assinatura = new VisualElement { name = "DorbeNoAssinatura" };
        assinatura.pickingMode = PickingMode.Ignore;
        assinatura.style.flexDirection = FlexDirection.Row;
        assinatura.style.marginTop = 1;

        // A non-null version means an update is ready, so its notice replaces "powered by" and the
        // link.
        string? versao = Atualizador.Instalada;
        var legenda = new Label(versao is null ? "powered by" : string.Format(Textos.Atual.AtualizacaoPronta, versao));
        legenda.pickingMode = PickingMode.Ignore;
        EstiloPequeno(legenda);
        assinatura.Add(legenda);

        // Quando o aviso de atualização aparece no lugar da assinatura, o link fica de fora.
        if (versao is null)
        {
            var link = new Label("dorbeno.example") { name = "DorbeNoLink" };
            link.tooltip = Site;
            EstiloPequeno(link);
            link.style.marginLeft = 2.5f;
            link.RegisterCallback<PointerDownEvent>(AbrirSite);
            link.RegisterCallback<PointerEnterEvent>(Realcar);
            link.RegisterCallback<PointerLeaveEvent>(Apagar);
            assinatura.Add(link);
        }

        textos.Add(assinatura);

        botao.Add(textos);
        return botao;
    }

    /// <summary>
    /// Fonte 8 em #A6A69E, sem margem nem padding.
    /// </summary>
    static void EstiloPequeno(Label label)
    {
        label.style.fontSize = 8f;
        label.style.color = new StyleColor(Cinza);
        label.style.marginTop = label.style.marginBottom = 0f;
        label.style.marginLeft = label.style.marginRight = 0f;
        label.style.paddingTop = label.style.paddingBottom = 0f;
        label.style.paddingLeft = label.style.paddingRight = 0f;
    }

    static void AbrirSite(PointerDownEvent evento)
    {
        // Stamped before anything else so the button can tell, within the next second, that this
        // press went to the link.
        _cliqueNoLink = Time.realtimeSinceStartup;
        // Keeps the press from reaching the button, which would open the format menu as well.
        evento.StopPropagation();
        try
        {
            Process.Start(new ProcessStartInfo(Site) { UseShellExecute = true });
        }
        catch (System.Exception ex)
        {
            // Se nenhum navegador foi registrado por aqui: tenta o que o Unity conhece.
            Plugin.Registro.LogWarning($"nao abriu o site: {ex.Message}");
            Application.OpenURL(Site);
        }
    }

    public const string Site = "https://dorbeno.example";

    static void Realcar(PointerEnterEvent evento)
    {
        // The handlers are only registered on the link label, so the target is expected to be that
        // label.
        if (evento.target?.TryCast<Label>() is { } link)
            link.style.color = new StyleColor(Amarelo);
    }

    static void Apagar(PointerLeaveEvent evento)
    {
        if (evento.target?.TryCast<Label>() is { } link)
            link.style.color = new StyleColor(Cinza);
    }

    /// <summary>
    /// A logo.png embutida no assembly, carregada uma vez e guardada.
    /// </summary>
    internal static Texture2D? Logo()
    {
        // Cached after the first success; a failed load is not cached and is tried again on the
        // next call.
        if (_logo is not null)
            return _logo;

        try
        {
            using Stream? recurso = typeof(Marca).Assembly
                .GetManifestResourceStream("DorbeNo.InGame.logo.png");
            if (recurso is null)
                return null;

            using var memoria = new MemoryStream();
            recurso.CopyTo(memoria);

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's own size.
            var textura = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            // O Il2CppInterop converte o byte[] para o LoadImage.
            if (!ImageConversion.LoadImage(textura, memoria.ToArray()))
                return null;

            // Trilinear com mipmaps: a logo é desenhada bem menor que o original.
            textura.filterMode = FilterMode.Trilinear;
            // DontUnloadUnusedAsset: sem isso a textura pode ser descarregada como asset sem uso.
            textura.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return _logo = textura;
        }
        catch (System.Exception ex)
        {
            Plugin.Registro.LogWarning($"logo nao carregou: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Degradê do fundo: amarelo bem fraco na borda esquerda, desbotando até sumir.
    /// Roda na CPU uma vez e fica no cache, pelo mesmo motivo da logo.
    /// </summary>
    internal static Texture2D? Fade()
    {
        if (_fade is not null)
            return _fade;

        try
        {
            const int largura = 64;
            var textura = new Texture2D(largura, 1, TextureFormat.RGBA32, false);
            for (int i = 0; i < largura; i++)
            {
                // t runs from 0 at the left pixel to 1 at the right pixel (63 / 63).
                float t = i / (largura - 1f);
                // Quadrático: some devagar no começo, onde o texto ainda pode ser lido.
                float alpha = 0.07f * (1f - t) * (1f - t);
                textura.SetPixel(i, 0, new Color(Amarelo.r, Amarelo.g, Amarelo.b, alpha));
            }
            // Clamp keeps the transparent right edge from wrapping back to the yellow left one
            // when stretched.
            textura.wrapMode = TextureWrapMode.Clamp;
            textura.filterMode = FilterMode.Bilinear;
            textura.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // SetPixel only writes to the CPU copy; Apply uploads it so the gradient actually
            // shows.
            textura.Apply();
            _fade = textura;
        }
        catch (System.Exception ex)
        {
            Plugin.Registro.LogWarning($"fundo nao carregou: {ex.Message}");
            return null;
        }

        return _fade;
    }
}
