// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a tree of elements with names, classes, inline style,
// callbacks and a panel. Not the real module: no layout engine and no renderer; worldBound is set by the game.
namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    internal sealed class Painel : IPanel
    {
        public Painel(VisualElement visualTree) => this.visualTree = visualTree;

        public VisualElement visualTree { get; }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        FlexDirection flexDirection { get; }
    }

    public delegate void EventCallback<in T>(T evt);

    public class VisualElement : Il2CppSystem.Object
    {
        internal VisualElement? _pai;
        internal readonly List<VisualElement> _filhos = new();
        internal IPanel? _painel;
        private readonly List<string> _classes = new();
        private readonly List<(Type Tipo, Action<EventBase> Chamar)> _callbacks = new();

        public string name { get; set; } = "";
        public string tooltip { get; set; } = "";
        public Estilo style { get; } = new();
        public IResolvedStyle resolvedStyle => style;
        public Hierarchy hierarchy => new(this);
        public Rect worldBound { get; set; }
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;

        /// <summary>The panel of the tree this element hangs in; null while it hangs in none.</summary>
        public IPanel? panel
        {
            get
            {
                VisualElement topo = this;
                while (topo._pai != null)
                    topo = topo._pai;
                return topo._painel;
            }
        }

        public void SetEnabled(bool value) => enabledSelf = value;
        public void Add(VisualElement child) => hierarchy.Add(child);

        public void RemoveFromHierarchy()
        {
            _pai?._filhos.Remove(this);
            _pai = null;
        }

        public void AddToClassList(string className)
        {
            if (!_classes.Contains(className))
                _classes.Add(className);
        }

        public void ClearClassList() => _classes.Clear();
        public bool ClassListContains(string className) => _classes.Contains(className);
        public IEnumerable<string> GetClasses() => _classes.ToArray();

        public void RegisterCallback<T>(EventCallback<T> callback) where T : EventBase =>
            _callbacks.Add((typeof(T), evento => callback((T)evento)));

        /// <summary>
        /// Calls only this element's callbacks whose registered type equals the event's exact type;
        /// unlike Unity's dispatcher there is no trickle-down or bubbling, so any walk up the
        /// parents is the caller's job.
        /// </summary>
        internal void Enviar(EventBase evento)
        {
            foreach (var (tipo, chamar) in _callbacks.ToArray())
                if (tipo == evento.GetType())
                    chamar(evento);
        }
    }

    public readonly struct Hierarchy
    {
        private readonly VisualElement _dono;

        internal Hierarchy(VisualElement dono) => _dono = dono;

        public VisualElement? parent => _dono._pai;
        public int childCount => _dono._filhos.Count;
        public VisualElement this[int index] => _dono._filhos[index];
        public int IndexOf(VisualElement element) => _dono._filhos.IndexOf(element);
        public void Add(VisualElement child) => Insert(childCount, child);

        public void Insert(int index, VisualElement child)
        {
            child.RemoveFromHierarchy();
            _dono._filhos.Insert(Math.Min(index, childCount), child);
            child._pai = _dono;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }

        public Label(string text) => this.text = text;
    }

    public class Button : TextElement
    {
        public Il2CppSystem.Action? clicked { get; set; }
    }

    public class Image : VisualElement
    {
        public Texture? image { get; set; }
    }

    /// <summary>A document of the game's screen: its root hangs in its panel's tree.</summary>
    public class UIDocument : MonoBehaviour
    {
        private readonly VisualElement _arvore = new() { name = "visualTree" };

        public UIDocument()
        {
            // Here the tree has its panel as soon as the document is constructed; in Unity the
            // root joins a panel only once the component is enabled with panel settings.
            _arvore._painel = new Painel(_arvore);
            _arvore.Add(rootVisualElement);
        }

        public VisualElement rootVisualElement { get; } = new() { name = "root" };

        protected override void AoDestruir() => _arvore._painel = null;
    }

    public abstract class EventBase
    {
        public VisualElement? target { get; internal set; }
        public bool isPropagationStopped { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;
    }

    public sealed class PointerDownEvent : EventBase { }
    public sealed class PointerEnterEvent : EventBase { }
    public sealed class PointerLeaveEvent : EventBase { }

    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Overflow { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum PickingMode { Position, Ignore }

    public struct StyleLength
    {
        public float value;

        public static implicit operator StyleLength(float v) => new() { value = v };
    }

    public struct StyleFloat
    {
        public float value;

        public static implicit operator StyleFloat(float v) => new() { value = v };
    }

    public struct StyleColor
    {
        public Color value;

        public StyleColor(Color v) => value = v;

        public static implicit operator StyleColor(Color v) => new(v);
    }

    public struct StyleBackground
    {
        public Texture2D? texture;

        public StyleBackground(Texture2D v) => texture = v;
    }

    public struct StyleEnum<T> where T : struct
    {
        public T value;

        public static implicit operator StyleEnum<T>(T v) => new() { value = v };
    }

    /// <summary>The inline style; the resolved style is read straight from it.</summary>
    public sealed class Estilo : IResolvedStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleEnum<Align> alignSelf { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength right { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength minWidth { get; set; }
        public StyleLength minHeight { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength borderTopLeftRadius { get; set; }
        public StyleLength borderTopRightRadius { get; set; }
        public StyleLength borderBottomLeftRadius { get; set; }
        public StyleLength borderBottomRightRadius { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleColor color { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleBackground backgroundImage { get; set; }

        /// <summary>
        /// Unlike Unity, which resolves style from stylesheets, inheritance and layout, an element
        /// here resolves only what was set inline, and an unset value reads as each enum's first
        /// member: Flex, Visible and Column.
        /// </summary>
        DisplayStyle IResolvedStyle.display => display.value;
        Visibility IResolvedStyle.visibility => visibility.value;
        FlexDirection IResolvedStyle.flexDirection => flexDirection.value;
    }
}
