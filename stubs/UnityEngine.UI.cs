// Stand-in for Unity's UI (UnityEngine.UI: Graphic, Image, Selectable, Button, Toggle, layout
// groups, LayoutRebuilder), UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction, with
// persistent listeners the host can set as a scene would) and UnityEngine.EventSystems (pointer
// handler interfaces, PointerEventData).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Events call their persistent listeners by reflection first and then their runtime listeners
    /// in the order they were added. The UI components mostly just hold values, and only
    /// HorizontalLayoutGroup does layout work, driven by LayoutRebuilder.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener stored with the event (as set in the inspector): a method named on a target.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public bool boolArgument;
        public float floatArgument;
        public string stringArgument;
        public Object objectArgument;
        public int argumentKind;

        internal void Invoke(object[] dynamicArgs)
        {
            if (Object.IsNull(target)) return;
            object arg = argumentKind switch
            {
                1 => boolArgument,
                2 => floatArgument,
                3 => stringArgument,
                4 => objectArgument,
                _ => null,
            };
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != methodName) continue;
                var ps = m.GetParameters();
                if (hasArgument && ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg)))
                {
                    m.Invoke(target, new[] { arg });
                    return;
                }
                if (!hasArgument && ps.Length == dynamicArgs.Length)
                {
                    m.Invoke(target, ps.Length == 0 ? null : dynamicArgs);
                    return;
                }
            }
            Debug.LogError("No method " + methodName + " on " + target.name + " for a persistent listener.");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Host: a listener kept with the event as a scene keeps it: target.methodName(), or with one fixed argument (bool, float, string or Object).</summary>
        public void HostAddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void HostAddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { target = target, methodName = methodName, hasArgument = true };
            switch (argument)
            {
                case bool b: call.boolArgument = b; call.argumentKind = 1; break;
                case float f: call.floatArgument = f; call.argumentKind = 2; break;
                case string s: call.stringArgument = s; call.argumentKind = 3; break;
                case Object o: call.objectArgument = o; call.argumentKind = 4; break;
                default: throw new ArgumentException("Unsupported persistent argument " + argument);
            }
            m_PersistentCalls.Add(call);
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                try
                {
                    call.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            // Only stores the value, whereas Unity's setter also marks the graphic's vertices
            // dirty for a redraw when the color changes.
            set => m_Color = value;
        }

        /// <summary>The material set, or a shared default one.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : DefaultMaterial;
            set => m_Material = value;
        }

        static Material defaultMaterial;
        static Material DefaultMaterial => defaultMaterial ??= new Material("Default UI Material");

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }

        [field: SerializeField] public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Selectable : Behaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged => m_OnValueChanged;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        [field: SerializeField] public RectOffset padding { get; set; } = new RectOffset();

        [field: SerializeField] public float spacing { get; set; }
    }

    /// <summary>Its row takes the summed width of its active children, with spacing and padding.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Unity's layout group places and sizes its children and leaves its own size to other
        /// components; this one sets only the group's own width and moves no child. With padding 4
        /// and 4, active children 20, 30 and 10 wide, and spacing 2, the width is 8 + 60 + 2 * 2 =
        /// 72, and the height stays as it was.
        /// </summary>
        internal void Rebuild()
        {
            var rt = (RectTransform)transform;
            float width = padding.horizontal;
            int count = 0;
            foreach (Transform child in rt)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform crt)) continue;
                width += crt.sizeDelta.x;
                count++;
            }
            if (count > 1) width += spacing * (count - 1);
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
        }
    }

    /// <summary>
    /// Does nothing here, unlike Unity's, which stacks and sizes its children, and LayoutRebuilder
    /// passes over it.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>Sizes every horizontal row under layoutRoot, innermost first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Rebuild(layoutRoot);

        static void Rebuild(Transform t)
        {
            foreach (Transform child in t)
                if (child.gameObject.activeSelf) Rebuild(child);
            var row = t.GetComponent<HorizontalLayoutGroup>();
            if (row != null && row.enabled) row.Rebuild();
        }
    }
}
