using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BepInEx.Core.Logging.Interpolation;
using SI.Bindable;
using SI.Core;
using UnityEngine;
using static SI.Bindable.Bindings;

namespace DorbeNo.InGame;

/// <summary>
/// Os UniqueId dos clubes na tela do jogo.
/// </summary>
internal sealed class ColetaClubes
{
    /// <summary>
    /// Every node and path this class creates starts with this prefix, so they stay apart from the
    /// game's own nodes.
    /// </summary>
    private const string Prefixo = "DorbeNo";

    /// <summary>Tempo maximo que podemos aguardar a arvore de dados do jogo.</summary>
    private const float Limite = 10f;

    /// <summary>Tempo para o bind por caminho resolver; depois somamos os times das divisoes.</summary>
    private const float EsperaListaDireta = 2f;

    /// <summary>
    /// Pedindo lasts until Concluir or Falhar runs. After that the state never changes again and
    /// callbacks are ignored.
    /// </summary>
    public enum Estado { Pedindo, Pronto, Falhou }

    public Estado Situacao { get; private set; } = Estado.Pedindo;

    /// <summary>Motivo da falha, para o log nao gravar apenas contagens zeradas.</summary>
    public string Erro { get; private set; }

    /// <summary>Ids prontos para casar com o mods.json; consulte apenas quando <see cref="Situacao"/> for Pronto.</summary>
    public IReadOnlyCollection<long> ClubeIds => _ids.Values.Distinct().ToList();

    /// <summary>
    /// The callback is stored with its key because Unbind needs the same delegate that was
    /// registered.
    /// </summary>
    private readonly List<(Key Bind, ValueChangedCallback) > _binds = new();
    private readonly List<Key> _nos = new();
    /// <summary>
    /// This is keyed by team index, so a repeated callback for one team overwrites its entry
    /// instead of adding another.
    /// </summary>
    private readonly Dictionary<int, long> _ids = new();

    /// <summary>
    /// Times de cada divisao.
    /// </summary>
    private readonly Dictionary<int, List<TypedValue>> _timesPorDivisao = new();

    private List<TypedValue> _times;
    private List<TypedValue> _divisoes;
    private readonly float _inicio;
    private readonly string _campo;
    private readonly string _campoAlternativo;
    private BindingSubsystem _dados;
    private bool _tentouDivisoes;
    private int _pedidos;

    /// <param name="alvo">A entidade da tela, copiada do panel_history.</param>
    public ColetaClubes(TypedValue alvo, string campo, string campoAlternativo = null)
    {
        _inicio = Time.unscaledTime;
        _campo = campo;
        _campoAlternativo = campoAlternativo;

        try
        {
            _dados = GameSubsystems.Get<BindingSubsystem>();
            if (_dados == null) { Falhar("sistema de dados do jogo nao encontrado"); return; }

            // A propria tela guarda a lista real.
            var noTela = ListaJaCarregada(alvo, campo);
            if (noTela != null)
            {
                Plugin.Registro.LogInfo($"dados do jogo: '{campo}' ja carregado na tela ({noTela.Count} times)");
                // Taking the list already on screen skips the bind round trip entirely.
                ReceberTimes(noTela);
                return;
            }

            // The target is written under the prefix so that the relative paths below resolve
            // against it.
            _nos.Add(new Key(ChamadaNativa.Set(_dados, $"{Prefixo}.Alvo", alvo)));
            Pedir($"{Prefixo}.Alvo.{campo}", valor =>
            {
                var times = Lista(valor);
                // Only the first non-null list is used. Later changes to the bound value do not
                // restart the requests.
                if (_times == null && times != null) ReceberTimes(times);
            });
        }
        catch (Exception e)
        {
            Falhar($"falha ao pedir a lista: {e.Message}");
        }
    }

    /// <summary>Chame a cada atualizacao; para ao receber as respostas ou ao estourar o tempo.</summary>
    public void Acompanhar()
    {
        if (Situacao != Estado.Pedindo) return;

        var decorrido = Time.unscaledTime - _inicio;
        // The division fallback runs at most once, only when an alternative field was given, and
        // only after 2 seconds without a direct answer.
        if (_times == null && !_tentouDivisoes && _campoAlternativo != null
            && decorrido > EsperaListaDireta)
            PedirDivisoes();

        // All divisions have answered. For example, with 3 divisions the merge happens once 3
        // entries exist.
        if (_times == null && _divisoes != null && _timesPorDivisao.Count >= _divisoes.Count)
            ReceberTimes(Juntar(_timesPorDivisao));

        // With an empty team list _pedidos is 0, so this concludes at once with no ids.
        if (_times != null && _ids.Count >= _pedidos) { Concluir(); return; }
        if (decorrido <= Limite) return;

        // Once the time limit passes, any ids at all count as success, even if some teams never
        // answered.
        if (_ids.Count > 0) { Concluir(); return; }
        // Nem todas as divisoes responderam; seguimos com os times que chegaram.
        if (_times == null && _timesPorDivisao.Count > 0)
        {
            // This starts the id requests late. The next call is past Limite, so it concludes if
            // any id arrives and fails otherwise.
            ReceberTimes(Juntar(_timesPorDivisao));
            return;
        }

        Falhar(_times == null ? "o jogo nao respondeu a lista de clubes"
                              : "o jogo nao respondeu os IDs dos clubes");
    }

    private void PedirDivisoes()
    {
        // The flag is set before the request, so a throw inside Pedir cannot cause a retry every
        // frame.
        _tentouDivisoes = true;
        Plugin.Registro.LogInfo($"dados do jogo: '{_campo}' sem resposta; somando os times de '{_campoAlternativo}'");
        Pedir($"{Prefixo}.Alvo.{_campoAlternativo}", valor =>
        {
            var divisoes = Lista(valor);
            // Repeated callbacks are ignored once the divisions are known, so no second set of
            // nodes is created.
            if (_divisoes != null || divisoes == null) return;
            _divisoes = divisoes;
            for (var d = 0; d < divisoes.Count; d++)
            {
                // The loop variable is copied so that each closure keeps its own division index.
                var indice = d;
                var no = $"{Prefixo}.D{indice}";
                _nos.Add(new Key(ChamadaNativa.Set(_dados, no, divisoes[indice])));
                Pedir($"{no}.TeamList", times =>
                {
                    var lista = Lista(times);
                    // A division that answers null is simply not recorded, so it never counts
                    // toward completion.
                    if (lista != null) _timesPorDivisao[indice] = lista;
                });
            }
        });
    }

    private static List<TypedValue> Juntar(Dictionary<int, List<TypedValue>> porDivisao)
    {
        var juntos = new List<TypedValue>();
        // Teams are concatenated in dictionary order. Duplicates are collapsed later by ClubeIds.
        foreach (var times in porDivisao.Values) juntos.AddRange(times);
        return juntos;
    }

    private void ReceberTimes(List<TypedValue> times)
    {
        _times = times;
        // Completion needs one id per team. For example, 20 teams require _ids.Count to reach 20.
        _pedidos = times.Count;
        for (var i = 0; i < times.Count; i++)
        {
            // This copy gives each closure its own team index.
            var indice = i;
            var no = $"{Prefixo}.T{indice}";
            _nos.Add(new Key(ChamadaNativa.Set(_dados, no, times[indice])));

            Pedir($"{no}.Club.UniqueId", valor =>
            {
                var id = LerId(valor);
                if (id.HasValue) _ids[indice] = id.Value;
            });
        }
    }

    /// <summary>Procura no historico a mesma entidade, nao qualquer tela com uma lista do mesmo nome.</summary>
    private List<TypedValue> ListaJaCarregada(TypedValue alvo, string campo)
    {
        List<TypedValue> noTela = null;
        // This stays true while the kept list is missing or came from a womens path, so a later
        // non-womens match may still replace it.
        var substituivel = true;

        var pilha = new Stack<(IReadOnlyNode No, int Nivel)>();
        pilha.Push((_dados.RootNode, 0));
        var passos = 0;

        // The step cap bounds the walk over the game's data tree. It stops after 200000 nodes even
        // if the stack is not empty.
        while (pilha.Count > 0 && passos++ < 200000)
        {
            var (no, nivel) = pilha.Pop();
            try
            {
                // A node matches only when its name is the field and its parent holds the same
                // entity as the target.
                var pai = no.Name == campo ? no.Parent?.Value : null;
                if (pai is { IsNull: false } && pai.Equals(alvo))
                {
                    var times = Lista(no.Value);
                    if (times is { Count: > 0 })
                    {
                        // A aba de futebol feminino carrega a lista dela no mesmo caminho;
                        // preferimos a tela comum.
                        var chave = no.Key;
                        var caminho = _dados.GetPathDebug(ref chave) ?? "";
                        var feminino = caminho.Contains("womens", StringComparison.OrdinalIgnoreCase);
                        // The first match is kept, and it is replaced only by a non-womens match
                        // while the kept one is womens. For example, womens then normal gives
                        // normal, and normal then womens gives normal.
                        if (noTela == null || (substituivel && !feminino)) { noTela = times; substituivel = feminino; }
                    }
                }
            }
            catch { }

            // Children below depth 60 are not explored.
            if (nivel >= 60) continue;
            for (var filho = no.FirstChild; filho != null; filho = filho.NextSibling)
                pilha.Push((filho, nivel + 1));
        }

        return noTela;
    }

    private static List<TypedValue> Lista(TypedValue valor)
    {
        if (valor is null || valor.IsNull) return null;
        // Any value that is not a list of TypedValue yields null, the same as a missing value.
        var lista = valor.Get()?.TryCast<Il2CppSystem.Collections.Generic.List<TypedValue>>();
        if (lista is null) return null;

        var copia = new List<TypedValue>(lista.Count);
        for (var i = 0; i < lista.Count; i++) copia.Add(TypedValue.CreateCopyFrom(lista[i]));
        return copia;
    }

    /// <summary>Pede um caminho e guarda o bind para ser solto em <see cref="Limpar"/>.</summary>
    private void Pedir(string caminho, Action<TypedValue> aoReceber)
    {
        ValueChangedCallback callback = new Action<Key, TypedValue>((_, valor) =>
        {
            // Answers that arrive after completion or failure are dropped. Exceptions are logged
            // so they never escape into the game's callback.
            try { if (Situacao == Estado.Pedindo && valor is not null) aoReceber(valor); }
            catch (Exception e) { Plugin.Registro.LogWarning($"dados do jogo: erro ao ler '{caminho}': {e.Message}"); }
        });

        var bind = ChamadaNativa.Bind(_dados, caminho, callback);
        _binds.Add((new Key(bind), callback));
    }

    private void Concluir()
    {
        Situacao = Estado.Pronto;
        Plugin.Registro.LogInfo(
            $"dados do jogo: {ClubeIds.Count} clubes de {_times?.Count ?? 0} times identificados em {Time.unscaledTime - _inicio:0.00}s");
        Limpar();
    }

    private void Falhar(string motivo)
    {
        Situacao = Estado.Falhou;
        Erro = motivo;
        Plugin.Registro.LogWarning($"dados do jogo: {motivo}");
        Limpar();
    }

    private void Limpar()
    {
        if (_dados == null) return;
        foreach (var (bind, callback) in _binds)
        {
            // The key is copied to a local because a ref argument cannot be the foreach variable.
            try { var soltar = bind; _dados.Unbind(ref soltar, callback); } catch { }
        }
        foreach (var no in _nos)
        {
            try { var remover = no; _dados.Remove(ref remover); } catch { }
        }
        _binds.Clear();
        _nos.Clear();
        // The callbacks are released only after every Unbind has been attempted.
        ChamadaNativa.Soltar();
    }

    /// <summary>Aceita inteiro com separadores de milhar; descarta texto com outros caracteres.</summary>
    private static long? LerId(TypedValue valor)
    {
        if (valor is null || valor.IsNull) return null;
        var bruto = valor.AsString() ?? "";

        // Only digits are kept, and only dot, comma, space or no-break space are allowed as
        // separators. For example, "1.234.567" gives 1234567, "12a" gives null, and "0" gives
        // null.
        var digitos = new string(bruto.Where(char.IsDigit).ToArray());
        if (digitos.Length == 0 || bruto.Any(c =>
                !char.IsDigit(c) && c is not ('.' or ',' or ' ' or '\u00a0'))) return null;
        // Overflow past long.MaxValue and non-positive values are both rejected.
        if (!long.TryParse(digitos, out var id) || id <= 0) return null;
        return id;
    }
}

/// <summary>A tela aberta agora, lida do historico de paineis.</summary>
internal static class TelaAtual
{
    private static string _ultimoResumo;

    /// <summary>
    /// "CompReference" ou "NationReference" quando a tela aponta para uma competicao ou selecao; null quando ha outra referencia.
    /// </summary>
    public static string TipoPrincipal()
    {
        var manager = SI.Core.ManualSingleton<FM.UI.PanelHistoryManagerModule>.Instance?.PanelHistoryManager;
        var history = manager?.m_history;
        var quantos = history?.Count ?? 0;
        if (quantos == 0) return null;

        // m_current e onde a tela atual fica no historico, nao necessariamente o ultimo item.
        var atual = quantos - 1;
        // If m_current cannot be read, the last history entry is used instead.
        try { atual = manager.m_current.Value; } catch { }
        // An index outside the history also falls back to the last entry.
        if (atual < 0 || atual >= quantos) atual = quantos - 1;

        var args = history[atual].Arguments;

        // Qualquer outra referencia na tela a torna generica.
        string tipo = null;
        var vistos = new List<string>();
        for (var i = 0; args != null && i < args.Count; i++)
        {
            try
            {
                var tipoDoArg = args[i].Value?.Get()?.GetIl2CppType()?.Name;
                // Only arguments whose type name ends in "Reference" are considered.
                if (tipoDoArg == null || !tipoDoArg.EndsWith("Reference", StringComparison.Ordinal)) continue;
                vistos.Add(tipoDoArg);
                if (tipoDoArg == "CompReference" || tipoDoArg == "NationReference")
                {
                    // The first competition or nation wins. "Outro" is never overwritten here,
                    // because ??= only fills null.
                    tipo ??= tipoDoArg;
                    continue;
                }
                // Any other reference makes the result null, whatever the order of the arguments.
                tipo = "Outro";
            }
            catch { }
        }
        var resumo = string.Join(",", vistos);
        // The summary is logged only when the set of references changes, not on every call.
        if (resumo != _ultimoResumo) { _ultimoResumo = resumo; Plugin.Registro.LogInfo($"tela atual: {resumo}"); }

        return tipo == "Outro" ? null : tipo;
    }

    // O primeiro argumento do tipo pedido na tela atual.
    public static TypedValue Objeto(string tipo)
    {
        var manager = SI.Core.ManualSingleton<FM.UI.PanelHistoryManagerModule>.Instance?.PanelHistoryManager;
        var history = manager?.m_history;
        var quantos = history?.Count ?? 0;
        if (quantos == 0) return null;

        var atual = quantos - 1;
        try { atual = manager.m_current.Value; } catch { }
        if (atual < 0 || atual >= quantos) atual = quantos - 1;

        var args = history[atual].Arguments;
        for (var i = 0; args != null && i < args.Count; i++)
        {
            try
            {
                var valor = args[i].Value;
                // Types are compared by exact name, and the first match in argument order is
                // returned.
                if (valor?.Get()?.GetIl2CppType()?.Name == tipo) return valor;
            }
            catch { }
        }
        return null;
    }
}

/// <summary>As chamadas de callback gerenciado precisam de runtime_invoke.</summary>
internal static unsafe class ChamadaNativa
{
    /// <summary>Campos com o ponteiro nativo dos metodos de Bindings que recebem ReadOnlySpan&lt;char&gt;.</summary>
    private const string MetodoBind = "NativeMethodInfoPtr_Bind_Public_Key_byref_ReadOnlySpan_1_Char_ValueChangedCallback_0";
    private const string MetodoSet = "NativeMethodInfoPtr_Set_Public_Key_byref_ReadOnlySpan_1_Char_TypedValue_NodeFlags_SetFlags_0";

    private static readonly Dictionary<string, IntPtr> Metodos = new();
    private static readonly List<Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase> Vivos = new();

    /// <summary>Registra o caminho e o delegate na arvore nativa em uma única chamada.</summary>
    public static ulong Bind(Bindings dados, string caminho, ValueChangedCallback callback)
    {
        // Sem esta referencia o GC nativo pode coletar o wrapper e a resposta bate em um ponteiro morto.
        Vivos.Add(callback);

        // The buffer holds UTF-16 text without relying on a terminator, because the length is
        // passed separately.
        var nomePtr = Marshal.StringToHGlobalUni(caminho);
        try
        {
            // ReadOnlySpan<char> montado a mao: ponteiro seguido do tamanho.
            var nome = stackalloc byte[16];
            *(IntPtr*)nome = nomePtr;
            *(int*)(nome + 2 * sizeof(int)) = caminho.Length;

            var args = stackalloc void*[2];
            args[0] = nome;
            args[1] = (void*)Il2CppInterop.Runtime.IL2CPP.Il2CppObjectBaseToPtrNotNull(callback);
            return Chamar(MetodoBind, dados, args);
        }
        finally
        {
            // The path memory lives only for the duration of the native call.
            Marshal.FreeHGlobal(nomePtr);
        }
    }

    /// <summary>Grava o valor no caminho da arvore nativa e devolve a chave do no.</summary>
    public static ulong Set(Bindings dados, string caminho, TypedValue valor)
    {
        var nomePtr = Marshal.StringToHGlobalUni(caminho);
        try
        {
            // O mesmo ReadOnlySpan<char> montado a mao do Bind.
            var nome = stackalloc byte[16];
            *(IntPtr*)nome = nomePtr;
            *(int*)(nome + 2 * sizeof(int)) = caminho.Length;

            // Os dois flags ficam no valor padrao.
            var flagsNo = default(NodeFlags);
            var flagsSet = default(SetFlags);
            var args = stackalloc void*[4];
            args[0] = nome;
            args[1] = (void*)Il2CppInterop.Runtime.IL2CPP.Il2CppObjectBaseToPtrNotNull(valor);
            args[2] = &flagsNo;
            args[3] = &flagsSet;
            return Chamar(MetodoSet, dados, args);
        }
        finally
        {
            Marshal.FreeHGlobal(nomePtr);
        }
    }

    /// <summary>Libera as referencias mantidas vivas apos a coleta concluir.</summary>
    public static void Soltar() => Vivos.Clear();

    private static ulong Chamar(string metodo, Bindings dados, void** args)
    {
        var excecao = IntPtr.Zero;
        var retorno = Il2CppInterop.Runtime.IL2CPP.il2cpp_runtime_invoke(
            Ponteiro(metodo), Il2CppInterop.Runtime.IL2CPP.Il2CppObjectBaseToPtrNotNull(dados), args, ref excecao);
        // A managed exception thrown by the native method is rethrown here.
        Il2CppInterop.Runtime.Il2CppException.RaiseExceptionIfNecessary(excecao);
        // The returned object is a boxed ulong key. A null return becomes 0.
        return retorno == IntPtr.Zero ? 0UL : *(ulong*)Il2CppInterop.Runtime.IL2CPP.il2cpp_object_unbox(retorno);
    }

    private static IntPtr Ponteiro(string campo)
    {
        // Pointers are looked up by reflection once per name and then cached.
        if (Metodos.TryGetValue(campo, out var ptr)) return ptr;
        var campoInfo = typeof(Bindings).GetField(campo,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            ?? throw new MissingFieldException(nameof(Bindings), campo);
        ptr = (IntPtr)campoInfo.GetValue(null);
        // A zero pointer means the method is not available, so the code fails here instead of
        // invoking null.
        if (ptr == IntPtr.Zero) throw new InvalidOperationException($"metodo nativo ausente: {campo}");
        return Metodos[campo] = ptr;
    }
}
