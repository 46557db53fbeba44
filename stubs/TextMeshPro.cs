// Stand-in for TextMeshPro (TMPro): text measured with a plain width per character, and an input
// field that edits while it is selected.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace TMPro {
    public enum FontStyles { Italic }
    public enum TextAlignmentOptions { Left }
    public enum TextWrappingModes { NoWrap }
    public class TMP_FontAsset : Object { }
    public class TMP_Text : Graphic {
        string value = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public bool richText = true;
        public Vector4 margin;
        public bool havePropertiesChanged { get; private set; }
        public Bounds textBounds { get; private set; }
        public string text { get => value; set { this.value = value ?? ""; havePropertiesChanged = true; } }
        // Lays the text out from the left edge of its rect, half the font size wide per character.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) {
            var area = rectTransform.rect; var width = value.Length * fontSize / 2f;
            textBounds = new Bounds(new Vector3(area.xMin + width / 2f, area.center.y, 0f), new Vector3(width, value.Length > 0 ? fontSize : 0f, 0f)); havePropertiesChanged = false;
        }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : Selectable {
        public enum LineType { SingleLine }
        public enum ContentType { Standard }
        string value = "";
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public LineType lineType;
        public ContentType contentType;
        public int characterLimit;
        public bool richText = true, restoreOriginalTextOnEscape = true, customCaretColor;
        public Color caretColor, selectionColor;
        public readonly UnityEvent<string> onValueChanged = new(), onSelect = new(), onDeselect = new(), onEndEdit = new(), onSubmit = new();
        public bool isFocused { get; private set; }
        public string text { get => value; set { var previous = this.value; SetTextWithoutNotify(value); if (this.value != previous) onValueChanged.Invoke(this.value); } }
        public void SetTextWithoutNotify(string input) { value = input ?? ""; if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit); }
        public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(value); }
        /// <summary>
        /// The field is focused as soon as it is selected here. The TextMeshPro field becomes
        /// focused only in the LateUpdate after it is activated.
        /// </summary>
        internal override void OnSelect() { isFocused = true; onSelect.Invoke(value); }
        internal override void OnDeselect() { DeactivateInputField(); onDeselect.Invoke(value); }
    }
}
