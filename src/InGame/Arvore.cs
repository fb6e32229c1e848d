using UnityEngine.UIElements;

namespace DorbeNo.InGame
{
    // Travessia recursiva da árvore de VisualElements, com guarda de
    // profundidade; elementos ocultos (e os seus filhos) são ignorados.
    internal static class Arvore
    {
        /// <summary>
        /// Depth-first, pre-order search: the element itself is tested before its children, and
        /// children are visited in hierarchy order, so the first visible match in that order is
        /// returned. With a depth of 0 at the root, the deepest elements checked are 60 levels
        /// below it; anything further down is treated as not found.
        /// </summary>
        public static VisualElement? Procurar(VisualElement? el,
            System.Func<VisualElement, bool> criterio, int nivel = 0)
        {
            // A null element or one past the depth limit ends this branch without throwing, so
            // callers can pass a root that may be missing.
            if (el == null || nivel > 60) return null;

            var rs = el.resolvedStyle;
            // Uses the resolved style, which reflects the computed layout rather than the inline
            // style. A hidden element returns before the test and before its children, so a
            // visible child under a hidden parent is never found.
            if (rs.display == DisplayStyle.None || rs.visibility == Visibility.Hidden) return null;

            if (criterio(el)) return el;

            // Uses hierarchy rather than the content container, so children added internally by
            // the element are also searched.
            for (int i = 0; i < el.hierarchy.childCount; i++)
            {
                var r = Procurar(el.hierarchy[i], criterio, nivel + 1);
                if (r != null) return r;
            }
            return null;
        }
    }
}
