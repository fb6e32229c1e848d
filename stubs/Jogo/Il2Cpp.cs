// Stand-in for Il2CppInterop's runtime and the Il2Cpp corlib types that the plug-in calls.
// Not the real library: a managed object stands where the game has a native one, and its "native pointer" is a GC handle.
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public abstract class Il2CppObjectBase
    {
        private IntPtr _ponteiro;

        public IntPtr Pointer => _ponteiro != IntPtr.Zero ? _ponteiro : _ponteiro = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static unsafe class IL2CPP
    {
        /// <summary>The returned value type, as the method's "box" (one call at a time, as on the game thread).</summary>
        private static readonly IntPtr Caixa = Marshal.AllocHGlobal(sizeof(ulong));

        public static IntPtr Il2CppObjectBaseToPtrNotNull(Il2CppObjectBase objeto) => (objeto ?? throw new NullReferenceException()).Pointer;

        /// <summary>The object behind a pointer.</summary>
        public static object? Objeto(IntPtr ponteiro) => GCHandle.FromIntPtr(ponteiro).Target;

        /// <summary>A native method: it gets the object and the argument array, and returns a ulong.</summary>
        public static IntPtr RegistrarMetodo(Func<object, IntPtr, ulong> metodo) => GCHandle.ToIntPtr(GCHandle.Alloc(metodo));

        public static IntPtr il2cpp_runtime_invoke(IntPtr metodo, IntPtr objeto, void** args, ref IntPtr excecao)
        {
            try
            {
                ulong valor = ((Func<object, IntPtr, ulong>)Objeto(metodo)!)(Objeto(objeto)!, (IntPtr)args);
                *(ulong*)Caixa = valor;
                return Caixa;
            }
            catch (Exception erro)
            {
                excecao = GCHandle.ToIntPtr(GCHandle.Alloc(erro));
                return IntPtr.Zero;
            }
        }

        public static IntPtr il2cpp_object_unbox(IntPtr objeto) => objeto;
    }

    public class Il2CppException : Exception
    {
        public Il2CppException(Exception interna) : base(interna.Message, interna) { }

        /// <summary>Throws what the native method threw.</summary>
        public static void RaiseExceptionIfNecessary(IntPtr excecao)
        {
            if (excecao == IntPtr.Zero)
                return;
            GCHandle handle = GCHandle.FromIntPtr(excecao);
            var erro = (Exception)handle.Target!;
            handle.Free();
            throw new Il2CppException(erro);
        }
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase
    {
        public virtual Type GetIl2CppType() => new(GetType().Name);
    }

    public sealed class Type
    {
        public Type(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>An Il2Cpp delegate, made from a System.Action.</summary>
    public sealed class Action : Object
    {
        private readonly System.Action _acao;

        private Action(System.Action acao) => _acao = acao;

        public void Invoke() => _acao();

        public static implicit operator Action(System.Action acao) => new(acao);

        public static Action operator +(Action? a, Action b) => a is null ? b : new(a._acao + b._acao);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Object
    {
        private readonly System.Collections.Generic.List<T> _itens;

        public List() => _itens = new();

        public List(IEnumerable<T> itens) => _itens = new(itens);

        public int Count => _itens.Count;

        public T this[int indice] => _itens[indice];

        public void Add(T item) => _itens.Add(item);
    }
}
