using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using FmKits;
using FmKits.Download;
using FmKits.Organizacao;
using Il2CppInterop.Runtime.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace DorbeNo.InGame;

/// <summary>
/// Botão "Baixar kits" na tela de cada clube no jogo.
/// </summary>
[BepInPlugin(Guid, "FM Kits Hub", Versao)]
public class Plugin : BasePlugin
{
    public const string Guid = "dorbeno.ingame";
    public const string Versao = "1.0.1";

    /// <summary>
    /// Log do BepInEx.
    /// </summary>
    internal static ManualLogSource Registro = null!;

    public override void Load()
    {
        Registro = Log;

        AddComponent<BotaoClube>();
        AddComponent<BotaoLote>();

        // Confere atualização em segundo plano.
        Atualizador.Iniciar();

        Log.LogInfo($"FM Kits Hub {Versao} carregado");
    }
}

/// <summary>O botão de baixar kits na tela do clube.</summary>
public class BotaoClube : MonoBehaviour
{
    private const string NomeBotao = "dorbeno-baixar";           // abre a escolha de formato
    private const string NomeBotaoEditor = "dorbeno-editar";
    /// <summary>
    /// O texto "(ID: n)" junto ao nome do clube; aceita ":" e "：" como separador.
    /// </summary>
    private static readonly Regex RegexId = new Regex(@"\bID\s*[:：]?\s*(\d+)");
    private readonly RecarregarGraficos _recarga = new RecarregarGraficos();
    private float _proximaBusca;
    private VisualElement? _botao;
    private TextElement? _rotulo;
    private TextElement? _textoId;
    private string? _clubeId;
    private volatile bool _ocupado;
    private volatile string? _mensagem;

    // Marcados pela instalação e tratados na thread do jogo (ver AcompanharRecarga)
    private volatile bool _recarregarGraficos;
    private volatile string? _mensagemFinal;

    /// <summary>
    /// Clube do botão que iniciou a recarga.
    /// </summary>
    private volatile string? _clubeRecarga;
    private float _limparMensagemEm;
    private string? _ultimoAviso;

    /// <summary>
    /// Acompanha a recarga na thread do jogo.
    ///
    /// Tudo o que mexe em objeto do Unity precisa estar na thread principal, por isso a recarga
    /// só é iniciada e acompanhada aqui, num Update.
    /// </summary>
    private void AcompanharRecarga()
    {
        // The flag is set from the install thread and consumed here on the game thread, so the
        // reload starts only on the main thread.
        if (_recarregarGraficos)
        {
            _recarregarGraficos = false;
            // If the reload cannot start, the message wraps the install result in a request to
            // restart the game.
            if (!_recarga.Iniciar(Instalador.UltimaPastaKits))
            {
                // Não deu para recarregar: a mensagem manda reiniciar o jogo.
                Concluir(string.Format(Textos.Atual.ReinicieJogo, _mensagemFinal));
            }
            return;
        }

        // Completion is polled every frame; the button stays busy until the reload reports it has
        // finished.
        if (_recarga.EmAndamento && _recarga.Acompanhar())
        {
            Concluir(_mensagemFinal);
        }
    }

    private void Concluir(string? mensagem)
    {
        _mensagem = mensagem;
        // The message is set before the busy flag is cleared, so the label never shows the default
        // text between the two writes.
        _ocupado = false;
    }

    private void Update()
    {
        try
        {
            // Antes de tudo: trocar o idioma do jogo tem que refletir já na próxima rodada do
            // update, mesmo com a tela do clube ainda aberta.
            Textos.Atualizar();
            AtualizarTela();
            AtualizarRotulo();
            AcompanharRecarga();
        }
        catch (Exception erro)
        {
            Plugin.Registro.LogError($"erro na tela do clube: {erro}");
            // After an error, the next hierarchy scan waits 5 seconds so a repeating failure does
            // not flood the log every frame.
            _proximaBusca = Time.unscaledTime + 5f;
        }
    }

    private void AtualizarTela()
    {
        // Both the button and the ID text must still be attached to a panel; if either has left
        // the screen, the button is searched for and built again.
        if (_botao != null && _botao.panel != null && _textoId != null && _textoId.panel != null)
        {
            // O botão ainda está na tela: só acompanha a troca do clube exibido.
            string? idAtual = LerId(_textoId.text);
            // The same screen can switch to another club without rebuilding the header; the old
            // club's message is then cleared.
            if (idAtual != null && idAtual != _clubeId)
            {
                _clubeId = idAtual;
                _mensagem = null;
            }
            return;
        }

        _botao = null;
        MenuFormato.FecharSeSumiu();

        // Varrer a hierarquia toda é caro; não compensa a cada quadro.
        if (Time.unscaledTime < _proximaBusca)
        {
            return;
        }
        // Scans run at most twice per second while the button is missing.
        _proximaBusca = Time.unscaledTime + 0.5f;

        foreach (UIDocument? documento in UnityEngine.Object.FindObjectsOfType<UIDocument>())
        {
            VisualElement? raiz = documento.rootVisualElement;
            if (raiz == null)
            {
                continue;
            }
            // Cada cabeçalho com o nome do clube.
            foreach (VisualElement header in ProcurarTodos(raiz, e => e.name == "NameAndNation" && Procurar(e, f => f.name == "ClubName") != null))
            {
                // O texto "(ID: n)" no mesmo cabeçalho diz qual clube está aberto.
                TextElement? textoId = Procurar(header, e => LerId(e.TryCast<TextElement>()?.text) != null)?.TryCast<TextElement>();
                if (textoId == null)
                {
                    // The repeat guard covers only the last warning, so two different warnings in
                    // turn will both be logged again.
                    LogarUmaVez($"achei o nome do clube, mas nao o texto \"(ID: n)\"");
                    continue;
                }

                // A linha de ações onde entra nosso botão.
                (VisualElement container, VisualElement acoes)? linha = ProcurarAcoes(header);
                if (linha == null)
                {
                    LogarUmaVez($"clube {LerId(textoId.text)}: nao achei o botao \"Acções\" no cabecalho");
                    continue;
                }

                Montar(linha.Value.container, linha.Value.acoes);
                _textoId = textoId;
                _clubeId = LerId(textoId.text);
                Plugin.Registro.LogInfo($"botao adicionado na tela do clube {_clubeId}");
                return;
            }
        }
    }

    /// <summary>Loga um aviso de diagnóstico uma única vez (não repete a cada busca).</summary>
    private void LogarUmaVez(string aviso)
    {
        if (aviso == _ultimoAviso)
        {
            return;
        }
        _ultimoAviso = aviso;
        Plugin.Registro.LogWarning(aviso);
    }

    /// <summary>
    /// Sobe do cabeçalho até achar um container "Actions" com o botão "Acções".
    /// O container é onde nosso botão é inserido (logo após o "Acções"), para nascer já alinhado.
    /// </summary>
    private static (VisualElement container, VisualElement acoes)? ProcurarAcoes(VisualElement inicio)
    {
        VisualElement? atual = inicio.hierarchy.parent;
        // The climb stops after 25 parents so a missing "Actions" container cannot walk the tree
        // without limit.
        for (int nivel = 0; nivel < 25 && atual != null; nivel++, atual = atual.hierarchy.parent)
        {
            foreach (VisualElement container in ProcurarTodos(atual, e => e.name == "Actions"))
            {
                // Um container que já tem o nosso botão é pulado; nos outros vale o primeiro
                // botão "Acções" encontrado.
                VisualElement? botaoAcoes = null;
                bool jaInserido = false;
                for (int i = 0; i < container.hierarchy.childCount; i++)
                {
                    VisualElement filho = container.hierarchy[i];
                    if (filho.name == NomeBotao)
                    {
                        jaInserido = true;
                    }
                    else if (botaoAcoes == null && (filho.name == "PluginContextMenuBindings" || TemClasse(filho, "buttons-button-primary-default")))
                    {
                        botaoAcoes = filho;
                    }
                }
                // A container that already holds our button is skipped, which keeps a second copy
                // from being inserted.
                if (botaoAcoes != null && !jaInserido)
                {
                    return (container, botaoAcoes);
                }
            }
        }
        return null;
    }

    private void Montar(VisualElement container, VisualElement botaoAcoes)
    {
        // O botão copia o visual do "Acções", menos as classes do menu de contexto.
        var botao = new Button { name = NomeBotao };
        botao.ClearClassList();
        foreach (string classe in Classes(botaoAcoes))
        {
            // Context-menu classes are dropped so our button does not behave like the "Acções"
            // menu.
            if (!classe.StartsWith("plugin-context-menu"))
            {
                botao.AddToClassList(classe);
            }
        }
        botao.tooltip = Textos.Atual.DicaClube;
        botao.style.marginLeft = 8;
        // O rótulo copia as classes do texto do "Acções".
        var texto = new Label(Textos.Atual.BaixarKits);
        texto.ClearClassList();
        VisualElement? textoAcoes = Procurar(botaoAcoes, e => e.TryCast<TextElement>() != null);
        if (textoAcoes != null)
        {
            foreach (string classe in Classes(textoAcoes))
            {
                // Sem a margem direita do texto original.
                if (!classe.StartsWith("margin-right"))
                {
                    texto.AddToClassList(classe);
                }
            }
        }
        botao.Add(texto);

        // What gets inserted is the wrapper returned by Marca, not the bare button.
        VisualElement envolto = Marca.Aplicar(botao, texto);

        botao.clicked += new System.Action(Clicar);

        int indice = container.hierarchy.IndexOf(botaoAcoes);
        // Inserting right after "Acções" keeps the button on the same row and in the same order.
        container.hierarchy.Insert(indice + 1, envolto);
        _botao = botao;
        _rotulo = texto;
    }

    private void Clicar()
    {
        // O clique no link da marca não baixa nada.
        if (Marca.CliqueNoLink())
        {
            return;
        }

        if (_ocupado || _clubeId == null)
        {
            return;
        }

        // Um segundo toque fecha o menu.
        if (MenuFormato.Aberto)
        {
            MenuFormato.Fechar();
            return;
        }

        // O clube aberto agora, capturado aqui: se a tela mudar antes da escolha do formato,
        // o Comecar confere que ainda é o mesmo clube e não faz nada.
        string id = _clubeId;
        MenuFormato.Abrir(_botao, formato => Comecar(id, formato));
    }

    private void Comecar(string id, Formato formato)
    {
        // Runs later from the menu; it is ignored if another install started or a different club
        // is now shown.
        if (_ocupado || id != _clubeId)
        {
            return;
        }
        _ocupado = true;
        _mensagem = Textos.Atual.Procurando;
        Plugin.Registro.LogInfo($"baixar kits do clube {id} ({formato})");
        // The task is not awaited, so any outcome must reach the UI through the volatile fields.
        _ = ExecutarAsync(id, formato);
    }

    private async Task ExecutarAsync(string id, Formato formato)
    {
        // Sai da thread do jogo antes do trabalho pesado.
        await Task.Delay(1).ConfigureAwait(false);
        // The progress callback runs off the game thread and only writes the message string, which
        // the label picks up in Update.
        Resultado r = await Instalador.InstalarClubeAsync(id, formato, m => _mensagem = m);
        // Sucesso ganha um ✓ na frente.
        string final = r.Tipo == TipoResultado.Ok ? "✓ " + r.Mensagem : r.Mensagem;

        // The reload is requested only when at least one kit was written; otherwise the button is
        // freed at once.
        if (r.KitsGravados > 0)
        {
            // Os kits novos só aparecem depois de recarregar os gráficos, o que é feito na
            // thread do jogo (ver AcompanharRecarga).
            _clubeRecarga = id;
            _mensagemFinal = final;
            _mensagem = Textos.Atual.AtualizandoJogo;
            // This flag is set last, so the game thread sees the final message and club already
            // stored.
            _recarregarGraficos = true;
        }
        else
        {
            _mensagem = final;
            _ocupado = false;
        }
    }

    private void AtualizarRotulo()
    {
        if (_rotulo == null || _botao?.panel == null)
        {
            return;
        }

        // A mensagem de resultado some sozinha depois de um tempo; a de execução só some
        // quando a instalação termina.
        string? mensagem = _mensagem;
        if (!_ocupado && mensagem != null)
        {
            // The first frame after the result schedules removal in 6 seconds; a later frame past
            // that time restores the default label.
            if (_limparMensagemEm == 0f)
            {
                _limparMensagemEm = Time.unscaledTime + 6f;
            }
            else if (Time.unscaledTime > _limparMensagemEm)
            {
                mensagem = _mensagem = null;
                _limparMensagemEm = 0f;
            }
        }
        else
        {
            _limparMensagemEm = 0f;
        }

        string texto = mensagem ?? Textos.Atual.BaixarKits;
        // The text is assigned only when it changes, to avoid redrawing the UI every frame.
        if (_rotulo.text != texto)
        {
            _rotulo.text = texto;
        }
        _botao.SetEnabled(!_ocupado);
    }

    /// <summary>
    /// O número de um texto como "(ID: 497)" ou "ID：497", ou null se não houver.
    /// </summary>
    private static string? LerId(string? texto)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return null;
        }
        Match m = RegexId.Match(texto);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>
    /// Copia as classes do elemento para uma lista do .NET.
    /// </summary>
    private static List<string> Classes(VisualElement el)
    {
        // The classes are copied into an Il2Cpp list first and then one by one into a .NET list
        // that plain C# loops can use.
        var classes = new Il2CppSystem.Collections.Generic.List<string>(el.GetClasses());
        var lista = new List<string>();
        for (int i = 0; i < classes.Count; i++)
        {
            lista.Add(classes[i]);
        }
        return lista;
    }

    private static VisualElement? Procurar(VisualElement el, Func<VisualElement, bool> criterio)
    {
        var achados = new List<VisualElement>();
        Coletar(el, criterio, achados, 0, true);
        return achados.Count > 0 ? achados[0] : null;
    }

    private static List<VisualElement> ProcurarTodos(VisualElement el, Func<VisualElement, bool> criterio)
    {
        var achados = new List<VisualElement>();
        Coletar(el, criterio, achados, 0, false);
        return achados;
    }

    private static void Coletar(VisualElement el, Func<VisualElement, bool> criterio, List<VisualElement> achados, int nivel, bool parar)
    {
        // Se não estiver visível, é de uma tela que nem foi aberta ainda.
        if (el == null || nivel > 60 || (parar && achados.Count > 0))
        {
            return;
        }
        IResolvedStyle estilo = el.resolvedStyle;
        // Hidden or undisplayed subtrees are never searched, so elements on closed screens are not
        // matched.
        if (estilo.display == DisplayStyle.None || estilo.visibility == Visibility.Hidden)
        {
            return;
        }
        if (criterio(el))
        {
            achados.Add(el);
            if (parar)
            {
                return;
            }
        }
        for (int i = 0; i < el.hierarchy.childCount; i++)
        {
            Coletar(el.hierarchy[i], criterio, achados, nivel + 1, parar);
        }
    }

    private static bool TemClasse(VisualElement el, string classe) => el.ClassListContains(classe);
}
