// Stand-in for the game's own types (interop assemblies SI.Core, SI.Bindable, SI.Translation, FM.UI): the data tree
// with its paths and binds, the game's entities, the resources map, the panels and the panel history.
// Not the game: only what the plug-in calls, and what the game does for it.
using Il2CppInterop.Runtime;
using SI.Core;
using UnityEngine;

namespace SI.Bindable
{
    public enum NodeFlags { None = 0 }
    public enum SetFlags { None = 0 }

    public readonly struct Key
    {
        public Key(ulong valor) => Valor = valor;

        public ulong Valor { get; }
    }

    /// <summary>The game's callback for a bound path, made from a delegate.</summary>
    public sealed class ValueChangedCallback : Il2CppSystem.Object
    {
        private readonly Action<Key, TypedValue> _acao;

        private ValueChangedCallback(Action<Key, TypedValue> acao) => _acao = acao;

        public void Invoke(Key chave, TypedValue valor) => _acao(chave, valor);

        public static implicit operator ValueChangedCallback(Action<Key, TypedValue> acao) => new(acao);
    }

    public interface IReadOnlyNode
    {
        string Name { get; }
        IReadOnlyNode? Parent { get; }
        TypedValue? Value { get; }
        Key Key { get; }
        IReadOnlyNode? FirstChild { get; }
        IReadOnlyNode? NextSibling { get; }
    }

    /// <summary>The game's data tree: named nodes at dotted paths, and binds that answer with the value at a path.</summary>
    public unsafe class Bindings : UnityEngine.Object
    {
        private static readonly IntPtr NativeMethodInfoPtr_Bind_Public_Key_byref_ReadOnlySpan_1_Char_ValueChangedCallback_0 =
            IL2CPP.RegistrarMetodo((alvo, args) => ((Bindings)alvo).Bind(Caminho(args), (ValueChangedCallback)Argumento(args, 1)).Valor);

        private static readonly IntPtr NativeMethodInfoPtr_Set_Public_Key_byref_ReadOnlySpan_1_Char_TypedValue_NodeFlags_SetFlags_0 =
            IL2CPP.RegistrarMetodo((alvo, args) => ((Bindings)alvo).Set(Caminho(args), (TypedValue)Argumento(args, 1),
                *(NodeFlags*)((void**)args)[2], *(SetFlags*)((void**)args)[3]).Valor);

        private readonly No _raiz = new("", null, new Key(0));
        private readonly Dictionary<ulong, No> _nos = new();
        private readonly Dictionary<ulong, ValueChangedCallback> _binds = new();
        private ulong _ultimaChave;

        public IReadOnlyNode RootNode => _raiz;

        /// <summary>Sets the value at a dotted path, creating its nodes.</summary>
        public Key Set(string caminho, TypedValue valor, NodeFlags flags, SetFlags setFlags)
        {
            No no = _raiz;
            foreach (string nome in caminho.Split('.'))
            {
                No? filho = no.Filhos.Find(f => f.Name == nome);
                if (filho == null)
                {
                    filho = new No(nome, no, new Key(++_ultimaChave));
                    no.Filhos.Add(filho);
                    _nos[filho.Key.Valor] = filho;
                }
                no = filho;
            }
            no.Value = valor;
            return no.Key;
        }

        /// <summary>Binds a dotted path: the callback gets the value there, read past the last node into the fields of
        /// the entity it holds. A path that leads nowhere gets no answer.</summary>
        public Key Bind(string caminho, ValueChangedCallback callback)
        {
            var chave = new Key(++_ultimaChave);
            _binds[chave.Valor] = callback;
            TypedValue? valor = Ler(caminho);
            if (valor != null)
                callback.Invoke(chave, valor);
            return chave;
        }

        public void Unbind(ref Key key, ValueChangedCallback callback) => _binds.Remove(key.Valor);

        public void Remove(ref Key key)
        {
            if (_nos.Remove(key.Valor, out No? no))
                no.Pai?.Filhos.Remove(no);
        }

        public string? GetPathDebug(ref Key key)
        {
            if (!_nos.TryGetValue(key.Valor, out No? no))
                return null;
            var nomes = new List<string>();
            for (No? atual = no; atual != _raiz && atual != null; atual = atual.Pai)
                nomes.Insert(0, atual.Name);
            return string.Join(".", nomes);
        }

        private TypedValue? Ler(string caminho)
        {
            No no = _raiz;
            TypedValue? valor = null;
            foreach (string nome in caminho.Split('.'))
            {
                No? filho = valor == null ? no.Filhos.Find(f => f.Name == nome) : null;
                if (filho != null)
                {
                    no = filho;
                    continue;
                }
                valor = (valor ?? no.Value)?.Campo(nome);
                if (valor == null)
                    return null;
            }
            return valor ?? no.Value;
        }

        private static string Caminho(IntPtr args)
        {
            byte* span = (byte*)((void**)args)[0];
            return new string(*(char**)span, 0, *(int*)(span + 8));
        }

        private static object Argumento(IntPtr args, int indice) => IL2CPP.Objeto((IntPtr)((void**)args)[indice])!;

        private sealed class No : IReadOnlyNode
        {
            public No(string nome, No? pai, Key chave)
            {
                Name = nome;
                Pai = pai;
                Key = chave;
            }

            public readonly List<No> Filhos = new();
            public No? Pai { get; }
            public string Name { get; }
            public Key Key { get; }
            public TypedValue? Value { get; set; }
            public IReadOnlyNode? Parent => Pai;
            public IReadOnlyNode? FirstChild => Filhos.FirstOrDefault();

            public IReadOnlyNode? NextSibling
            {
                get
                {
                    int indice = Pai?.Filhos.IndexOf(this) ?? -1;
                    return indice >= 0 && indice + 1 < Pai!.Filhos.Count ? Pai.Filhos[indice + 1] : null;
                }
            }
        }
    }

    public sealed class BindingSubsystem : Bindings { }
}

namespace SI.Core
{
    /// <summary>A value of the game's data: a game entity, a list of values, or a text.</summary>
    public sealed class TypedValue : Il2CppSystem.Object
    {
        private readonly Il2CppSystem.Object? _objeto;
        private readonly string? _texto;

        public TypedValue(Il2CppSystem.Object? objeto) => _objeto = objeto;

        public TypedValue(string texto) => _texto = texto;

        public bool IsNull => _objeto == null && _texto == null;

        public Il2CppSystem.Object? Get() => _objeto;

        public string? AsString() => _texto ?? _objeto?.GetIl2CppType().Name;

        public static TypedValue CreateCopyFrom(TypedValue outro) => outro._texto != null ? new(outro._texto) : new(outro._objeto);

        public override bool Equals(object? outro) => outro is TypedValue v && ReferenceEquals(v._objeto, _objeto) && v._texto == _texto;

        public override int GetHashCode() => HashCode.Combine(_objeto, _texto);

        internal TypedValue? Campo(string nome) => (_objeto as Entidade)?.Campos.GetValueOrDefault(nome);
    }

    /// <summary>A game entity (CompReference, NationReference, Team, Club...) with its named fields.</summary>
    public class Entidade : Il2CppSystem.Object
    {
        private readonly string _tipo;

        public Entidade(string tipo) => _tipo = tipo;

        public Dictionary<string, TypedValue> Campos { get; } = new();

        public override Il2CppSystem.Type GetIl2CppType() => new(_tipo);
    }

    public static class GameSubsystems
    {
        public static T? Get<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    }

    public static class ManualSingleton<T> where T : class
    {
        public static T? Instance { get; set; }
    }

    /// <summary>The game's map of graphics resources; a registered folder adds every file under it.</summary>
    public class ResourcesSubsystem : UnityEngine.Object
    {
        public Dictionary<string, string> m_resourceMap { get; } = new();

        public void RegisterLocalPath(string pasta, Il2CppSystem.Object? opcoes)
        {
            foreach (string arquivo in Directory.EnumerateFiles(pasta, "*", SearchOption.AllDirectories))
                m_resourceMap[Path.GetRelativePath(pasta, arquivo).Replace('\\', '/').ToLowerInvariant()] = arquivo;
        }
    }

    public class PanelManager : UnityEngine.Object
    {
        public int Recargas { get; private set; }

        public void ReloadPanels()
        {
            Recargas++;
            Console.WriteLine($"[PanelManager] panels reloaded ({Recargas})");
        }
    }
}

namespace SI.Translation
{
    public static class TranslationManager
    {
        /// <summary>The game's language, as its settings name it.</summary>
        public static string CurrentLanguage { get; set; } = "English";
    }
}

namespace FM.UI
{
    using Il2CppSystem.Collections.Generic;

    public class PanelHistoryManagerModule : Il2CppSystem.Object
    {
        public PanelHistoryManager PanelHistoryManager { get; } = new();
    }

    public class PanelHistoryManager : Il2CppSystem.Object
    {
        public List<PanelHistoryEntry> m_history { get; } = new();
        public int? m_current { get; set; }
    }

    /// <summary>One screen of the history, with the arguments it was opened with.</summary>
    public class PanelHistoryEntry : Il2CppSystem.Object
    {
        public List<PanelArgument> Arguments { get; } = new();
    }

    public class PanelArgument : Il2CppSystem.Object
    {
        public PanelArgument(TypedValue value) => Value = value;

        public TypedValue Value { get; }
    }
}

namespace Jogo
{
    using System.Reflection;
    using UnityEngine.UIElements;

    /// <summary>What the game's engine does for the plug-in: frames, and the user's pointer.</summary>
    public static class Motor
    {
        private static readonly Dictionary<System.Type, MethodInfo?> Updates = new();

        /// <summary>One frame: Update on every live component.</summary>
        public static void Quadro()
        {
            foreach (MonoBehaviour componente in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                System.Type tipo = componente.GetType();
                if (!Updates.TryGetValue(tipo, out MethodInfo? update))
                    Updates[tipo] = update = tipo.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                update?.Invoke(componente, null);
            }
        }

        /// <summary>A press: PointerDownEvent bubbling up until stopped, then clicked on the Button it lies in.</summary>
        public static void Pressionar(VisualElement alvo)
        {
            var evento = new PointerDownEvent { target = alvo };
            for (VisualElement? e = alvo; e != null && !evento.isPropagationStopped; e = e.hierarchy.parent)
                e.Enviar(evento);
            for (VisualElement? e = alvo; e != null; e = e.hierarchy.parent)
                if (e is Button botao)
                {
                    if (botao.enabledSelf)
                        botao.clicked?.Invoke();
                    return;
                }
        }

        public static void Entrar(VisualElement alvo) => alvo.Enviar(new PointerEnterEvent { target = alvo });

        public static void Sair(VisualElement alvo) => alvo.Enviar(new PointerLeaveEvent { target = alvo });
    }
}
