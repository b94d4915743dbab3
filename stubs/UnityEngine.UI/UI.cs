// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): UI components
// as data, button clicks and pointer events delivered to the handler interfaces (the finger's taps and drags, with
// Input's pointer over the frames), an event's persistent calls, layout groups that place children.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
	}
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
	public interface ICanvasRaycastFilter { }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 a);
	public abstract class UnityEventBase
	{
		/// <summary>The calls that the scene wires (kept by a copy, unlike listeners added at run time): a method by name on an object's scripts, with the argument that the call holds, else the event's.</summary>
		internal readonly List<Tuple<GameObject, string, object>> persistent = new List<Tuple<GameObject, string, object>>();
		public void AddPersistentListener(GameObject target, string method, object arg = null) { persistent.Add(Tuple.Create(target, method, arg)); }
		protected void InvokePersistent(object arg) { foreach (var p in persistent.ToList()) p.Item1.SendMessage(p.Item2, p.Item3 ?? arg, SendMessageOptions.DontRequireReceiver); }
	}
	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction a) { calls.Add(a); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { InvokePersistent(null); foreach (UnityAction a in calls.ToList()) a(); }
	}
	public class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) { calls.Add(a); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 v) { InvokePersistent(v); foreach (UnityAction<T0> a in calls.ToList()) a(v); }
	}
}

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, BeginDrag, EndDrag }
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData e); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData e); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData e); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData e); }

	public class BaseEventData
	{
		public BaseEventData() { }
		public BaseEventData(EventSystem es) { }
	}
	public struct RaycastResult
	{
		public GameObject gameObject;
	}
	public class PointerEventData : BaseEventData
	{
		public PointerEventData() { }
		public PointerEventData(EventSystem es) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public int pointerId { get; set; }
		public bool dragging { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
	}

	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		private static EventSystem currentSystem;
		/// <summary>
		/// Finds an EventSystem in the scene the first time it is read and keeps it; Unity's
		/// current is instead the first enabled EventSystem, set as systems are enabled.
		/// </summary>
		public static EventSystem current { get { if (currentSystem == null) currentSystem = FindObjectOfType<EventSystem>(); return currentSystem; } set { currentSystem = value; } }
		public GameObject currentSelectedGameObject { get; private set; }
		/// <summary>
		/// Only stores the object; Unity's SetSelectedGameObject also sends OnDeselect to the old
		/// selection and OnSelect to the new one.
		/// </summary>
		public void SetSelectedGameObject(GameObject g, BaseEventData e) { currentSelectedGameObject = g; }
		/// <summary>The UI under the pointer: each active raycast target whose rectangle holds the position, the last drawn first.</summary>
		public void RaycastAll(PointerEventData e, List<RaycastResult> results)
		{
			results.Clear();
			// Tests every Graphic directly, with no GraphicRaycaster needed and no CanvasGroup
			// blocksRaycasts check; in Unity the raycasters find the hits, and a group with
			// blocksRaycasts off hides its graphics.
			foreach (UnityEngine.UI.Graphic g in FindObjectsOfType<UnityEngine.UI.Graphic>().Reverse())
			{
				RectTransform r = g.transform as RectTransform;
				if (g.raycastTarget && g.isActiveAndEnabled && r != null && r.rect.Contains((Vector2)r.InverseTransformPoint(e.position)))
					results.Add(new RaycastResult { gameObject = g.gameObject });
			}
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T>(T handler, BaseEventData eventData);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);
		public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
		public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);
		public static readonly EventFunction<IDropHandler> dropHandler = (h, e) => h.OnDrop((PointerEventData)e);
		/// <summary>Calls the handler interface T on every enabled component of the object; returns whether any took it.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T) || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled)) continue;
				any = true;
				try { f((T)(object)c, data); } catch (Exception ex) { Engine.Report(ex); }
			}
			return any;
		}
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
		{
			GameObject h = GetEventHandler<T>(root);
			if (h != null) Execute(h, data, f);
			return h;
		}
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}
		public static bool CanHandleEvent<T>(GameObject g) where T : IEventSystemHandler
		{
			return g.GetComponents<Component>().Any(c => c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled));
		}
	}

	public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
		public List<Entry> triggers = new List<Entry>();
		private void Fire(EventTriggerType id, BaseEventData e) { foreach (Entry en in triggers.ToList()) if (en.eventID == id) en.callback.Invoke(e); }
		public virtual void OnPointerClick(PointerEventData e) { Fire(EventTriggerType.PointerClick, e); }
		public virtual void OnPointerDown(PointerEventData e) { Fire(EventTriggerType.PointerDown, e); }
		public virtual void OnPointerUp(PointerEventData e) { Fire(EventTriggerType.PointerUp, e); }
		public virtual void OnPointerEnter(PointerEventData e) { Fire(EventTriggerType.PointerEnter, e); }
		public virtual void OnPointerExit(PointerEventData e) { Fire(EventTriggerType.PointerExit, e); }
		public virtual void OnBeginDrag(PointerEventData e) { Fire(EventTriggerType.BeginDrag, e); }
		public virtual void OnDrag(PointerEventData e) { Fire(EventTriggerType.Drag, e); }
		public virtual void OnEndDrag(PointerEventData e) { Fire(EventTriggerType.EndDrag, e); }
		public virtual void OnDrop(PointerEventData e) { Fire(EventTriggerType.Drop, e); }
	}

	/// <summary>
	/// The player's finger: taps and drags on a named object, delivered as Unity's input module does, with the
	/// pointer that Input reports (the mouse position, button 0 and one touch) pressed and released over the frames.
	/// </summary>
	public static class PointerInput
	{
		public static PointerEventData Data(GameObject target, Vector2 pos)
		{
			RaycastResult r = new RaycastResult { gameObject = target };
			return new PointerEventData { position = pos, pointerCurrentRaycast = r, pointerEnter = target, pointerPress = target };
		}
		private static Vector2 PositionOf(GameObject g) { return g.transform.position; }
		/// <summary>The finger on the screen over a world point: where a UI object is (the stand-in's canvas is the screen), else through the main camera.</summary>
		private static Vector2 ScreenOf(GameObject g, Vector2 world)
		{
			bool ui = g.GetComponentInParent<Canvas>() != null || g.GetComponentInParent<UnityEngine.UI.Graphic>() != null;
			return ui || Camera.main == null ? world : (Vector2)Camera.main.WorldToScreenPoint(world);
		}
		/// <summary>What Input reports for the next frame: the mouse at that point and one touch there.</summary>
		private static void Finger(Vector2 screen)
		{
			Input.mousePosition = screen;
			Input.TouchList.Clear();
			Input.TouchList.Add(new Touch { position = screen });
		}
		/// <summary>The active UI object that lies on top at a world point (its rectangle holds it) and takes T, else null.</summary>
		public static GameObject At<T>(Vector2 p, GameObject except = null) where T : IEventSystemHandler
		{
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<RectTransform>())
				.Where(r => r.gameObject != except && ExecuteEvents.CanHandleEvent<T>(r.gameObject) && r.rect.Contains((Vector2)r.InverseTransformPoint(p)))
				.Select(r => r.gameObject).LastOrDefault();
		}
		/// <summary>Down, up and click on the object (or the nearest parent that handles each); OnMouseDown, OnMouseUp and OnMouseUpAsButton on an object with a collider.</summary>
		public static void Tap(GameObject target)
		{
			Vector2 at = PositionOf(target), screen = ScreenOf(target, at);
			bool collider = target.GetComponent<Collider>() != null || target.GetComponent<Collider2D>() != null;
			PointerEventData e = Data(target, at);
			Finger(screen);
			Input.Press(KeyCode.Mouse0);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerEnterHandler);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerDownHandler);
			if (collider) target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			Engine.Step();
			Finger(screen);
			Input.Release(KeyCode.Mouse0);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerClickHandler);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerExitHandler);
			if (collider && target.activeInHierarchy) { target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver); target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver); }
			Engine.Step();
			Input.TouchList.Clear();
		}
		/// <summary>
		/// Drags the object to a world position in a few steps, a frame each: pointer-enter and pointer-exit to
		/// what the finger passes over, then drops it on whatever lies there.
		/// </summary>
		public static void Drag(GameObject target, Vector2 to, GameObject dropOn = null, int steps = 4)
		{
			Drag(target, new[] { to }, dropOn, steps);
		}

		/// <summary>As Drag to a position, with the finger held down through each point of the path in turn: a stroke that turns corners.</summary>
		public static void Drag(GameObject target, Vector2[] path, GameObject dropOn = null, int steps = 4)
		{
			Vector2 from = PositionOf(target), to = path[path.Length - 1];
			PointerEventData e = Data(target, from);
			Finger(ScreenOf(target, from));
			Input.Press(KeyCode.Mouse0);
			GameObject over = ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerEnterHandler);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerDownHandler);
			GameObject dragged = ExecuteEvents.GetEventHandler<IDragHandler>(target) ?? target;
			e.pointerDrag = dragged; e.dragging = true;
			ExecuteEvents.Execute(dragged, e, ExecuteEvents.beginDragHandler);
			Engine.Step();
			List<Vector2> points = new List<Vector2>();
			Vector2 last = from;
			foreach (Vector2 corner in path)
			{
				for (int i = 1; i <= steps; i++) points.Add(Vector2.Lerp(last, corner, i / (float)steps));
				last = corner;
			}
			last = from;
			foreach (Vector2 p in points)
			{
				e.delta = p - last; e.position = p; last = p;
				e.pointerCurrentRaycast = new RaycastResult { gameObject = dropOn };
				Finger(ScreenOf(target, p));
				GameObject now = ExecuteEvents.GetEventHandler<IPointerEnterHandler>(At<IPointerEnterHandler>(p, dragged == target ? target : null));
				if (now != over)
				{
					ExecuteEvents.Execute(over, e, ExecuteEvents.pointerExitHandler);
					e.pointerEnter = now;
					ExecuteEvents.Execute(now, e, ExecuteEvents.pointerEnterHandler);
					over = now;
				}
				ExecuteEvents.Execute(dragged, e, ExecuteEvents.dragHandler);
				Engine.Run(2 * Engine.FrameTime); // the finger moves over two frames a step
			}
			Finger(ScreenOf(target, to));
			Input.Release(KeyCode.Mouse0);
			ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerUpHandler);
			if (dropOn != null) ExecuteEvents.ExecuteHierarchy(dropOn, e, ExecuteEvents.dropHandler);
			e.dragging = false;
			ExecuteEvents.Execute(dragged, e, ExecuteEvents.endDragHandler);
			ExecuteEvents.Execute(over, e, ExecuteEvents.pointerExitHandler);
			Engine.Step();
			Input.TouchList.Clear();
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget { get; set; } = true;
		private Material m_Material;
		private static Material s_DefaultGraphicMaterial;
		public Material material { get { return m_Material ?? defaultGraphicMaterial; } set { m_Material = value; } }
		public static Material defaultGraphicMaterial { get { return s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material()); } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		/// <summary>The mesh of the last rebuild, which SetAllDirty or SetVerticesDirty asks for (the canvas's part).</summary>
		public VertexHelper Mesh { get; private set; }
		public virtual void SetAllDirty() { SetVerticesDirty(); }
		/// <summary>
		/// Rebuilds the mesh at once; Unity only marks the graphic, and the canvas rebuilds it
		/// before drawing.
		/// </summary>
		public virtual void SetVerticesDirty() { Mesh = new VertexHelper(); OnPopulateMesh(Mesh); }
		/// <summary>
		/// Sets the colour's alpha at once and ignores the duration; Unity's CrossFadeAlpha fades
		/// the CanvasRenderer's alpha over time and leaves color unchanged.
		/// </summary>
		public void CrossFadeAlpha(float a, float d, bool ignoreTimeScale) { Color c = color; c.a = a; color = c; }
		/// <summary>
		/// Image inherits this empty body, so its size stays as it is; Unity's Image sizes its
		/// rectangle to the sprite's pixel size.
		/// </summary>
		public virtual void SetNativeSize() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { }
	}
	public abstract class MaskableGraphic : Graphic { }
	public class VertexHelper : IDisposable
	{
		public readonly List<UIVertex> Vertices = new List<UIVertex>();
		public readonly List<int> Indices = new List<int>();
		public int currentVertCount { get { return Vertices.Count; } }
		public void Clear() { Vertices.Clear(); Indices.Clear(); }
		/// <summary>
		/// Keeps only the position; the colour and UV that Unity's VertexHelper stores are dropped.
		/// </summary>
		public void AddVert(Vector3 p, Color32 c, Vector2 uv) { Vertices.Add(new UIVertex { position = p }); }
		public void AddTriangle(int a, int b, int c) { Indices.Add(a); Indices.Add(b); Indices.Add(c); }
		public void Dispose() { }
	}
	public struct UIVertex
	{
		public Vector3 position;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced }
		[SerializeField] private Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1;
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get; set; } = 14;
	}

	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
	}
	public class Outline : Shadow { }
	public class GraphicRaycaster : UIBehaviour { }

	public struct SpriteState { public Sprite pressedSprite; }

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public static List<Selectable> allSelectables { get { return FindObjectsOfType<Selectable>().ToList(); } }
		[SerializeField] private bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
		public SpriteState spriteState { get; set; }
		public virtual bool IsInteractable() { return m_Interactable && GetComponentsInParent<CanvasGroup>().All(g => g.interactable); }
		/// <summary>The nearest selectable to the right (Unity's automatic navigation), else null.</summary>
		public Selectable FindSelectableOnRight()
		{
			Vector3 p = transform.position;
			// Picks the nearest by plain distance among those further right; Unity also weighs how
			// closely each one lies along the direction.
			return allSelectables.Where(s => s != this && s.IsInteractable() && s.transform.position.x > p.x)
				.OrderBy(s => (s.transform.position - p).sqrMagnitude).FirstOrDefault();
		}
		/// <summary>
		/// These handlers do nothing, so there is no colour tint or sprite swap on hover or press,
		/// and pressing does not select the object as Unity's Selectable does.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData e) { }
		public virtual void OnPointerUp(PointerEventData e) { }
		public virtual void OnPointerEnter(PointerEventData e) { }
		public virtual void OnPointerExit(PointerEventData e) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		/// <summary>
		/// Any pointer button clicks here; Unity's Button reacts only to the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData e) { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public Graphic graphic;
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (graphic != null) graphic.CrossFadeAlpha(value ? 1 : 0, 0, true);
				onValueChanged.Invoke(value);
			}
		}
		public virtual void OnPointerClick(PointerEventData e) { if (IsActive() && IsInteractable()) isOn = !isOn; }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		[SerializeField] private float m_Value;
		public float minValue = 0, maxValue = 1;
		public bool wholeNumbers;
		public SliderEvent onValueChanged = new SliderEvent();
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v; onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType { Standard, IntegerNumber, DecimalNumber }
		public enum LineType { SingleLine, MultiLineNewline }
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[SerializeField] private string m_Text = "";
		public Text textComponent;
		public int characterLimit;
		public ContentType contentType;
		public LineType lineType;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public OnValidateInput onValidateInput;
		public string text
		{
			get { return m_Text; }
			set
			{
				// contentType is not applied; Unity's InputField drops characters that do not fit
				// an integer or decimal content type when text is set.
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
		/// <summary>The player types: each character goes through onValidateInput, then the edit ends.</summary>
		public void Type(string typed)
		{
			string accepted = "";
			foreach (char c in typed ?? "")
			{
				char validated = onValidateInput != null ? onValidateInput(accepted, accepted.Length, c) : c;
				if (validated != '\0') accepted += validated;
			}
			text = accepted;
			onEndEdit.Invoke(m_Text);
		}
		public virtual void OnPointerClick(PointerEventData e) { }
	}

	public class Dropdown : Selectable, IPointerClickHandler
	{
		public class OptionData { public string text; public OptionData() { } public OptionData(string t) { text = t; } public OptionData(string t, Sprite i) { text = t; } }
		public class DropdownEvent : UnityEvent<int> { }
		[SerializeField] private int m_Value;
		public List<OptionData> options = new List<OptionData>();
		public Text captionText;
		public DropdownEvent onValueChanged = new DropdownEvent();
		/// <summary>
		/// Takes any value, including one outside the options; Unity clamps it to the option range
		/// and ignores the set when there are no options.
		/// </summary>
		public int value { get { return m_Value; } set { if (m_Value == value) return; m_Value = value; RefreshShownValue(); onValueChanged.Invoke(value); } }
		public void AddOptions(List<string> o) { options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
		public void AddOptions(List<OptionData> o) { options.AddRange(o); RefreshShownValue(); }
		/// <summary>
		/// The caption is not refreshed, so it keeps the old option's text; Unity's ClearOptions
		/// calls RefreshShownValue.
		/// </summary>
		public void ClearOptions() { options.Clear(); m_Value = 0; }
		/// <summary>
		/// Leaves the caption as it is when the value is out of range; Unity clamps the index and
		/// blanks the caption when there are no options.
		/// </summary>
		public void RefreshShownValue() { if (captionText != null && m_Value >= 0 && m_Value < options.Count) captionText.text = options[m_Value].text; }
		public virtual void OnPointerClick(PointerEventData e) { }
	}

	public interface ILayoutElement { }
	public interface ILayoutController { }
	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		public bool ignoreLayout;
		public float minWidth = -1, preferredWidth = -1;
	}
	public abstract class LayoutGroup : UIBehaviour, ILayoutController
	{
		public RectOffset padding = new RectOffset();
		protected IEnumerable<RectTransform> Children
		{
			get
			{
				foreach (Transform t in transform)
				{
					if (!t.gameObject.activeSelf || Engine.Destroying(t.gameObject)) continue; // one destroyed this frame is gone when Unity lays out
					LayoutElement le = t.GetComponent<LayoutElement>();
					if (le != null && le.ignoreLayout) continue;
					yield return (RectTransform)t;
				}
			}
		}
		/// <summary>Places the active children (Unity does this before each frame is drawn).</summary>
		public abstract void Arrange();
		protected virtual void LateUpdate() { Arrange(); }
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		protected void Line(bool horizontal)
		{
			float at = horizontal ? padding.left : -padding.top;
			foreach (RectTransform c in Children)
			{
				// Each child keeps its own sizeDelta; the LayoutElement sizes, child alignment and
				// control-size settings that Unity's groups use are not applied.
				float size = horizontal ? c.sizeDelta.x : c.sizeDelta.y;
				c.anchoredPosition = horizontal ? new Vector2(at + size / 2, c.anchoredPosition.y) : new Vector2(c.anchoredPosition.x, at - size / 2);
				at += horizontal ? size + spacing : -(size + spacing);
			}
		}
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { public override void Arrange() { Line(true); } }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { public override void Arrange() { Line(false); } }
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;
		public override void Arrange()
		{
			List<RectTransform> cs = Children.ToList();
			if (cs.Count == 0) return;
			RectTransform me = (RectTransform)transform;
			int cols = constraint == Constraint.FixedColumnCount ? Math.Max(1, constraintCount)
				: constraint == Constraint.FixedRowCount ? Math.Max(1, (cs.Count + constraintCount - 1) / Math.Max(1, constraintCount))
				: Math.Max(1, (int)((me.sizeDelta.x - padding.horizontal + spacing.x) / (cellSize.x + spacing.x)));
			int rows = (cs.Count + cols - 1) / cols;
			float w = cols * cellSize.x + (cols - 1) * spacing.x, h = rows * cellSize.y + (rows - 1) * spacing.y;
			for (int i = 0; i < cs.Count; i++)
			{
				int col = i % cols, row = i / cols;
				cs[i].sizeDelta = cellSize;
				// Centres the whole block in the parent and ignores padding; Unity's grid starts
				// at startCorner, by default the upper left, and places the block by
				// childAlignment inside the padding.
				cs[i].anchoredPosition = new Vector2(-w / 2 + cellSize.x / 2 + col * (cellSize.x + spacing.x), h / 2 - cellSize.y / 2 - row * (cellSize.y + spacing.y));
			}
		}
	}
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform rt) { foreach (LayoutGroup g in rt.GetComponentsInChildren<LayoutGroup>()) g.Arrange(); }
	}
}
