// The game's part: its objects, and its screens as it draws them (a club header, a competition, a nation).
using System.Reflection;
using FM.UI;
using SI.Bindable;
using SI.Core;
using SI.Translation;
using UnityEngine;
using UnityEngine.UIElements;
using Lista = Il2CppSystem.Collections.Generic.List<SI.Core.TypedValue>;

namespace Exemplo;

public static class Telas
{
    /// <summary>The game's objects (data, resources, panels, language) and the 3D-kits plug-in beside this one.</summary>
    public static void IniciarJogo(string idioma)
    {
        new BindingSubsystem();
        new ResourcesSubsystem();
        new PanelManager();
        TranslationManager.CurrentLanguage = idioma;
        // Loads the 3D-kits assembly by name, so it must be resolvable from the running program or
        // this call throws.
        Assembly.Load("FMActionLink.Kits");
    }

    /// <summary>A club's header: its name and "(ID: n)", and the "Acções" button in the Actions row.</summary>
    public static UIDocument Clube(string id)
    {
        // The club entity carries no fields; the id reaches the screen only through the "(ID: n)"
        // label text.
        Abrir(new Entidade("ClubReference"));
        var documento = new UIDocument();
        var cabecalho = new VisualElement { name = "ClubHeader" };
        var nome = new VisualElement { name = "NameAndNation" };
        nome.Add(new Label("Club") { name = "ClubName" });
        nome.Add(new Label($"(ID: {id})") { name = "ClubId" });
        var acoes = new VisualElement { name = "Actions" };
        var botao = new VisualElement { name = "ActionsButton" };
        botao.AddToClassList("buttons-button-primary-default");
        botao.AddToClassList("plugin-context-menu-button");
        var texto = new Label("Acções");
        texto.AddToClassList("sitext");
        texto.AddToClassList("margin-right-4");
        botao.Add(texto);
        acoes.Add(botao);
        cabecalho.Add(nome);
        cabecalho.Add(acoes);
        documento.rootVisualElement.Add(cabecalho);
        return documento;
    }

    /// <summary>A competition: its teams in TeamList.</summary>
    public static UIDocument Liga(IEnumerable<string> ids)
    {
        var comp = new Entidade("CompReference");
        comp.Campos["TeamList"] = Times(ids);
        Abrir(comp);
        return Cabecalho("(Comp: 1)");
    }

    /// <summary>A nation: its clubs only through its two divisions.</summary>
    public static UIDocument Pais(IEnumerable<string> ids)
    {
        var todos = ids.ToList();
        var nacao = new Entidade("NationReference");
        // Splits the ids at Count / 2 into two Division entities: with 5 ids the first gets 2 and
        // the second 3; with 1 id the first is empty.
        nacao.Campos["DivisionList"] = new TypedValue(new Lista(new[] { todos.Take(todos.Count / 2), todos.Skip(todos.Count / 2) }.Select(parte =>
        {
            var divisao = new Entidade("Division");
            divisao.Campos["TeamList"] = Times(parte);
            return new TypedValue(divisao);
        })));
        Abrir(nacao);
        return Cabecalho("(Nation: 1)");
    }

    /// <summary>
    /// Depth-first pre-order search that tests the root before its children and returns the first
    /// match, or null when nothing matches. It walks hierarchy rather than the content children.
    /// </summary>
    public static VisualElement? Achar(VisualElement raiz, Func<VisualElement, bool> criterio)
    {
        if (criterio(raiz))
            return raiz;
        // Recursion stops at the first child subtree that yields a match, so later siblings are
        // not visited.
        for (int i = 0; i < raiz.hierarchy.childCount; i++)
            if (Achar(raiz.hierarchy[i], criterio) is { } achado)
                return achado;
        return null;
    }

    /// <summary>The element tree: names, classes and texts.</summary>
    public static string Arvore(VisualElement elemento, int nivel = 0) =>
        $"{new string(' ', 2 * nivel)}{elemento.GetType().Name} '{elemento.name}' [{string.Join(" ", elemento.GetClasses())}]"
        + (elemento is TextElement texto ? $" \"{texto.text}\"" : "") + "\n"
        + string.Concat(Enumerable.Range(0, elemento.hierarchy.childCount).Select(i => Arvore(elemento.hierarchy[i], nivel + 1)));

    /// <summary>The screen's entity as the panel history's current entry.</summary>
    private static void Abrir(Entidade referencia)
    {
        // A fresh module is made on every call, so each screen replaces the history that an
        // earlier call installed.
        var modulo = new PanelHistoryManagerModule();
        var entrada = new PanelHistoryEntry();
        // The reference is the entry's only argument.
        entrada.Arguments.Add(new PanelArgument(new TypedValue(referencia)));
        modulo.PanelHistoryManager.m_history.Add(entrada);
        // Marks index 0, the entry just added, as current.
        modulo.PanelHistoryManager.m_current = 0;
        // Installing the module as the singleton is what makes this history visible to code that
        // reads the instance.
        ManualSingleton<PanelHistoryManagerModule>.Instance = modulo;
    }

    /// <summary>
    /// Wraps each id as a Team whose Club field holds a Club entity with UniqueId set to that id,
    /// giving the Team, Club, UniqueId chain.
    /// </summary>
    private static TypedValue Times(IEnumerable<string> ids) => new(new Lista(ids.Select(id =>
    {
        var clube = new Entidade("Club");
        clube.Campos["UniqueId"] = new TypedValue(id);
        var time = new Entidade("Team");
        time.Campos["Club"] = new TypedValue(clube);
        return new TypedValue(time);
    })));

    private static UIDocument Cabecalho(string textoId)
    {
        var documento = new UIDocument();
        // The row gets a fixed 1200 by 48 bound at the origin and lays out its two labels side by
        // side.
        var linha = new VisualElement { name = "HeaderRow", worldBound = new Rect(0, 0, 1200, 48) };
        linha.style.flexDirection = FlexDirection.Row;
        linha.Add(new Label("Name") { name = "HeaderName" });
        linha.Add(new Label(textoId) { name = "HeaderId" });
        documento.rootVisualElement.Add(linha);
        return documento;
    }
}
