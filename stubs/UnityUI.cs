// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems), with
// the selection rules that the search field relies on.
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class Image : Graphic {
        public enum Type { Simple }
        public Sprite sprite;
        public Type type;
    }
    public class RectMask2D : MonoBehaviour { }
    public struct Navigation {
        public enum Mode { None }
        public Mode mode;
    }
    public class Selectable : MonoBehaviour {
        bool interactableValue = true;
        public Graphic targetGraphic;
        public Navigation navigation;
        // A selectable that stops taking input lets go of the selection, as in the engine.
        public bool interactable {
            get => interactableValue;
            set { interactableValue = value; var events = EventSystem.current; if (!value && events != null && events.currentSelectedGameObject == gameObject) events.SetSelectedGameObject(null); }
        }
        internal virtual void OnSelect() { }
        internal virtual void OnDeselect() { }
    }
    public class Button : Selectable { }
    public class Scrollbar : Selectable { public float value; }
}
namespace UnityEngine.EventSystems {
    using UnityEngine.UI;
    public class EventSystem : MonoBehaviour {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }
        void Awake() { current = this; }
        // A selectable that takes no input is not selected.
        public void SetSelectedGameObject(GameObject selected) {
            if (alreadySelecting || selected == currentSelectedGameObject || selected?.GetComponent<Selectable>()?.interactable == false) return;
            alreadySelecting = true; var previous = currentSelectedGameObject; currentSelectedGameObject = selected;
            previous?.GetComponent<Selectable>()?.OnDeselect(); selected?.GetComponent<Selectable>()?.OnSelect();
            alreadySelecting = false;
        }
    }
}
