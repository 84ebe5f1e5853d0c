// Stand-in for the Unity engine's UI: UnityEvents, the event system and the UI components.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneEvent(Dictionary<object, object> map);

        // A listener on an object of the cloned hierarchy calls its clone, as a saved (persistent) listener does.
        internal static T Remap<T>(T call, Dictionary<object, object> map) where T : Delegate =>
            call.Target != null && map.TryGetValue(call.Target, out var clone) ? (T)Delegate.CreateDelegate(typeof(T), clone, call.Method) : call;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) calls.Add(call); }
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
        /// <summary>
        /// Cloned events keep their runtime listeners, retargeted by Remap, whereas Unity's
        /// Instantiate copies only persistent listeners, so listeners added with AddListener are
        /// not on a real clone.
        /// </summary>
        internal override UnityEventBase CloneEvent(Dictionary<object, object> map)
        {
            var e = (UnityEvent)MemberwiseClone();
            e.calls = calls.ConvertAll(c => Remap(c, map));
            return e;
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
        internal override UnityEventBase CloneEvent(Dictionary<object, object> map)
        {
            var e = (UnityEvent<T0>)MemberwiseClone();
            e.calls = calls.ConvertAll(c => Remap(c, map));
            return e;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine
{
    public class CanvasRenderer
    {
        float alpha = 1f;
        public void SetAlpha(float alpha) => this.alpha = alpha;
        public float GetAlpha() => alpha;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Math.Clamp(value, 0f, 1f); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        static readonly List<Graphic> fading = new List<Graphic>();
        Color m_Color = Color.white;
        [NonSerialized] readonly CanvasRenderer m_CanvasRenderer = new CanvasRenderer();
        [NonSerialized] float fadeFrom, fadeTo, fadeTime, fadeLength;
        [NonSerialized] bool fadeUnscaled;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public CanvasRenderer canvasRenderer => m_CanvasRenderer;

        // Tweens the renderer's alpha from its current value; advanced by Engine.Step.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fading.Remove(this);
            // The tween runs here even on an inactive object, while Unity's tween runner jumps
            // straight to the end value when the object is inactive.
            if (duration <= 0f) { m_CanvasRenderer.SetAlpha(alpha); return; }
            fadeFrom = m_CanvasRenderer.GetAlpha();
            fadeTo = alpha;
            fadeTime = 0f;
            fadeLength = duration;
            fadeUnscaled = ignoreTimeScale;
            fading.Add(this);
        }

        internal static void RunTweens()
        {
            foreach (var g in fading.ToArray())
            {
                if (g.destroyed) { fading.Remove(g); continue; }
                g.fadeTime += g.fadeUnscaled ? Engine.step : Engine.step * Time.timeScale;
                float k = g.fadeTime + 1e-4f >= g.fadeLength ? 1f : g.fadeTime / g.fadeLength;
                g.m_CanvasRenderer.SetAlpha(g.fadeFrom + (g.fadeTo - g.fadeFrom) * k);
                if (k >= 1f) fading.Remove(g);
            }
        }
    }

    public class Image : Graphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Math.Clamp(value, 0f, 1f); }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        int m_FontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        Image m_Image;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        // Unset, it is the Image on the same object (as the editor assigns it).
        public Image image { get => m_Image != null ? m_Image : (m_Image = GetComponent<Image>()); set => m_Image = value; }
        /// <summary>
        /// Only the interactable flag counts here, whereas Unity also refuses interaction when a
        /// parent CanvasGroup disallows it.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>
        /// Any pointer button clicks here, whereas Unity's Button ignores all but the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool m_IsOn;

        // A different value calls onValueChanged with it; the same value does nothing. Switching one on
        // switches the others of its group off.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // Nothing here keeps one toggle of a group on, so the last one can be switched
                // off, which Unity's group refuses unless allowSwitchOff is set.
                if (value && group != null)
                    foreach (Toggle t in Resources.FindObjectsOfTypeAll<Toggle>()) if (t != this && t.group == group) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour { }

    public class InputField : Selectable
    {
        string m_Text = "";
        [NonSerialized] bool m_Focused;

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        // Focused from ActivateInputField or Select until DeactivateInputField.
        public bool isFocused => m_Focused;
        /// <summary>
        /// Focus comes at once here, whereas Unity's InputField only activates on its next update.
        /// </summary>
        public void ActivateInputField() => m_Focused = true;
        public void DeactivateInputField() => m_Focused = false;
        public override void Select() { base.Select(); m_Focused = true; }
    }

    public class ScrollRect : UIBehaviour
    {
        RectTransform m_Content;
        Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public Vector2 normalizedPosition { get => m_NormalizedPosition; set => m_NormalizedPosition = value; }
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Unity's default reference resolution is 800 by 600, not this portrait size.
        /// </summary>
        Vector2 m_ReferenceResolution = new Vector2(720f, 1280f);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        TextAnchor m_ChildAlignment;
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        int m_ConstraintCount = 2;
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }
    }
}
