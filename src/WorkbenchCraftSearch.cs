/*
 * Adds a text search field to the crafting panel and narrows the recipe list to items whose
 * displayed name contains every typed word. Plugin.Awake binds the layout settings, checks the
 * reflected members and installs the patches. The InventoryGui patches call
 * SearchController.Attach, which creates or reuses one controller component per inventory and
 * builds the field. Typing replaces Query and marks a refresh; LateUpdate then invokes
 * UpdateCraftingPanel, and the UpdateRecipeList prefix filters the list it is given. The static
 * SearchController.Current links the controller to the patches, and a Chat.HasFocus patch reports
 * focus while the field is being edited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace WorkbenchCraftSearch {
    [BepInPlugin(Id, "WorkbenchCraftSearch", Version)]
    public sealed class Plugin : BaseUnityPlugin {
        public const string Id = "local.valheim.workbenchcraftsearch";
        public const string Version = "1.0.2";
        internal static Plugin Instance;
        internal ConfigEntry<float> Width, Height, OffsetX, OffsetY;
        Harmony harmony;
        void Awake() {
            Instance = this;
            // Width and Height are clamped to the given ranges; the offsets are unbounded and are
            // added after the automatic placement.
            Width = Config.Bind("Appearance", "Width", 130f, new ConfigDescription("Search width in UI units.", new AcceptableValueRange<float>(80f, 240f)));
            Height = Config.Bind("Appearance", "Height", 28f, new ConfigDescription("Search height in UI units.", new AcceptableValueRange<float>(20f, 40f)));
            OffsetX = Config.Bind("Appearance", "OffsetX", 0f, "Horizontal adjustment in UI units.");
            OffsetY = Config.Bind("Appearance", "OffsetY", 0f, "Vertical adjustment in UI units (positive = up).");
            // Any failure below removes the patches already applied, so the game keeps running
            // without search instead of partly patched.
            try {
                SearchController.ValidateBindings();
                harmony = new Harmony(Id);
                harmony.PatchAll(typeof(Plugin).Assembly);
                // The Awake postfix only fires for inventories created after patching, so an
                // inventory that already exists is attached here directly.
                if (InventoryGui.instance != null) SearchController.Attach(InventoryGui.instance);
                Logger.LogInfo("WorkbenchCraftSearch " + Version + " loaded.");
            }
            catch (Exception error) {
                if (harmony != null) harmony.UnpatchSelf();
                Logger.LogError("Could not enable craft search: " + error);
            }
        }
        /// <summary>
        /// Clearing Instance turns Report into a no-op and makes PositionField return early.
        /// </summary>
        void OnDestroy() { if (SearchController.Current != null) Destroy(SearchController.Current); if (harmony != null) harmony.UnpatchSelf(); Instance = null; }
        internal static void Report(Exception error) { if (Instance != null) Instance.Logger.LogError(error); }
    }
    /// <summary>
    /// Awake, Show and UpdateCraftingPanel all call Attach, so the field is rebuilt or reactivated
    /// whenever the panel appears or refreshes; Attach returns early when the field is intact.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    static class InventoryAwakePatch { static void Postfix(InventoryGui __instance) { SearchController.Attach(__instance); } }
    [HarmonyPatch(typeof(InventoryGui), "Show", new[] { typeof(Container), typeof(int) })]
    static class InventoryShowPatch { static void Prefix(InventoryGui __instance) { SearchController.Attach(__instance); } }
    [HarmonyPatch(typeof(InventoryGui), "UpdateCraftingPanel", new[] { typeof(bool) })]
    static class CraftingPanelPatch { static void Prefix(InventoryGui __instance) { SearchController.Attach(__instance); } }
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList", new[] { typeof(List<Recipe>) })]
    static class RecipeListPatch {
        // Priority.Last runs this prefix after other prefixes, so it filters whatever list they
        // left in place.
        [HarmonyPriority(Priority.Last)]
        static void Prefix(InventoryGui __instance, ref List<Recipe> __0) {
            var controller = SearchController.Current;
            // An empty query, another inventory or a null list leaves the argument untouched.
            if (controller == null || !controller.Owns(__instance) || controller.Query.IsEmpty || __0 == null) return;
            var query = controller.Query;
            // FindAll builds a new list, so the caller's list is not changed. Names are localized
            // before matching, so the search uses the display language. Recipes without item data
            // are dropped only while a query is active.
            __0 = __0.FindAll(recipe => recipe != null && recipe.m_item != null && recipe.m_item.m_itemData != null && query.Matches(Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name)));
        }
    }
    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    static class InventoryHidePatch { static void Prefix(InventoryGui __instance) { var controller = SearchController.Current; if (controller != null && controller.Owns(__instance)) controller.Clear(); } }
    [HarmonyPatch(typeof(Chat), "HasFocus")]
    static class ChatFocusPatch { static void Postfix(ref bool __result) { __result = __result || SearchController.BlockGameInput; } }
    public sealed class SearchController : MonoBehaviour {
        internal static SearchController Current;
        /// <summary>
        /// Both lookups are resolved once and are null when the member is absent; ValidateBindings
        /// turns that into an exception during Awake.
        /// </summary>
        static readonly MethodInfo Refresh = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel", new[] { typeof(bool) });
        static readonly FieldInfo CraftTimer = AccessTools.Field(typeof(InventoryGui), "m_craftTimer");
        InventoryGui gui;
        TMP_InputField input;
        TMP_Text placeholder;
        GameObject root;
        RectTransform rect;
        internal SearchQuery Query = new SearchQuery("");
        /// <summary>
        /// dirty marks a pending panel refresh, finishEditingRequested a deferred focus release,
        /// and initializationFailed stops this component from ever rebuilding.
        /// </summary>
        bool dirty, finishEditingRequested, initializationFailed;
        string language;
        readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// Last frame through which game input stays blocked after a focus change; -1 blocks
        /// nothing.
        /// </summary>
        int blockThroughFrame = -1;
        internal static void ValidateBindings() { if (Refresh == null || CraftTimer == null) throw new MissingMemberException("Unsupported InventoryGui: UpdateCraftingPanel or m_craftTimer is missing."); }
        internal static void Attach(InventoryGui inventory) {
            if (inventory == null || inventory.m_crafting == null || inventory.m_craftingStationName == null) return;
            var controller = inventory.GetComponent<SearchController>();
            if (controller == null) controller = inventory.gameObject.AddComponent<SearchController>();
            // A component that failed once stays disabled for the life of that inventory.
            if (controller.initializationFailed) return;
            // The field still exists under the crafting panel, so it only needs reactivating.
            if (controller.root != null && controller.rect != null && controller.input != null && controller.rect.parent == inventory.m_crafting) {
                if (!controller.root.activeSelf) controller.root.SetActive(true);
                return;
            }
            // Typed text is carried over when the field has to be rebuilt.
            var value = controller.input != null ? controller.input.text : "";
            // Destroy is deferred to the end of the frame, so the old field is hidden first to
            // avoid two fields being visible.
            if (controller.root != null) { controller.root.SetActive(false); Destroy(controller.root); }
            try {
                // SetTextWithoutNotify skips OnChanged, so Query is set by hand and a refresh is
                // queued only for a non-empty value.
                controller.Initialize(inventory); controller.input.SetTextWithoutNotify(value); controller.Query = new SearchQuery(value);
                if (!controller.Query.IsEmpty) controller.dirty = true;
                controller.enabled = true;
            } catch (Exception error) {
                controller.initializationFailed = true; controller.enabled = false;
                if (Current == controller) Current = null; if (controller.root != null) Destroy(controller.root); Plugin.Report(error);
            }
        }
        internal bool Owns(InventoryGui inventory) { return gui == inventory; }
        /// <summary>
        /// True while the field is focused, or up to one frame after a focus change. Example: focus
        /// leaves on frame 500, blockThroughFrame becomes 501, and game input stays blocked on
        /// frames 500 and 501.
        /// </summary>
        internal static bool BlockGameInput { get { var controller = Current; return controller != null && controller.input != null && controller.input.gameObject.activeInHierarchy && (controller.input.isFocused || Time.frameCount <= controller.blockThroughFrame); } }
        /// <summary>
        /// Builds the field while root is inactive, then positions and shows it. The anchor at the
        /// panel's top left and a left-middle pivot make anchoredPosition give the left edge and
        /// the vertical centre.
        /// </summary>
        void Initialize(InventoryGui inventory) {
            gui = inventory;
            if (gui.m_crafting == null || gui.m_craftingStationName == null) throw new MissingMemberException("The crafting panel is unavailable.");
            Current = this;
            root = new GameObject("WorkbenchCraftSearch", typeof(RectTransform));
            root.SetActive(false);
            rect = (RectTransform)root.transform;
            rect.SetParent(gui.m_crafting, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, .5f);
            var background = root.AddComponent<Image>();
            var source = gui.m_tabCraft != null ? gui.m_tabCraft.GetComponent<Image>() : null;
            // Reuses the craft tab's sprite so the field matches the tab styling.
            if (source != null) { background.sprite = source.sprite; background.type = source.type; }
            background.color = new Color(.18f, .15f, .14f, .95f); background.raycastTarget = true;
            // The viewport is inset 7 units sideways and 5 vertically, and RectMask2D clips text
            // that overflows.
            var viewport = NewRect("Viewport", rect); Stretch(viewport, 7f, 5f); viewport.gameObject.AddComponent<RectMask2D>();
            var text = NewText("Text", viewport, gui.m_craftingStationName); placeholder = NewText("Placeholder", viewport, gui.m_craftingStationName); placeholder.color = new Color(.8f, .76f, .68f, .7f); placeholder.fontStyle = FontStyles.Italic;
            input = root.AddComponent<TMP_InputField>(); input.targetGraphic = background; input.textViewport = viewport; input.textComponent = text; input.placeholder = placeholder;
            // Rich text is off so typed angle brackets stay literal, and Escape does not restore
            // earlier text.
            input.lineType = TMP_InputField.LineType.SingleLine; input.contentType = TMP_InputField.ContentType.Standard; input.characterLimit = 80; input.richText = false; input.restoreOriginalTextOnEscape = false;
            input.customCaretColor = true; input.caretColor = new Color(1f, .830f, .25f); input.selectionColor = new Color(1f, .76f, .15f, .3f);
            // Navigation is off so arrow keys move the caret and do not change the UI selection.
            var navigation = input.navigation; navigation.mode = Navigation.Mode.None; input.navigation = navigation;
            input.onValueChanged.AddListener(OnChanged); input.onSelect.AddListener(delegate { blockThroughFrame = Time.frameCount + 1; }); input.onDeselect.AddListener(delegate { blockThroughFrame = Time.frameCount + 1; });
            // Ending an edit only sets a flag; the actual deselection waits for LateUpdate.
            input.onEndEdit.AddListener(delegate { RequestFinishEditing(); }); input.onSubmit.AddListener(delegate { RequestFinishEditing(); });
            UpdateLanguage(); PositionField(); root.SetActive(true);
        }
        static RectTransform NewRect(string name, Transform parent) { var target = (RectTransform)new GameObject(name, typeof(RectTransform)).transform; target.SetParent(parent, false); return target; }
        static void Stretch(RectTransform target, float x, float y) { target.anchorMin = Vector2.zero; target.anchorMax = Vector2.one; target.offsetMin = new Vector2(x, y); target.offsetMax = new Vector2(-x, -y); }
        /// <summary>
        /// Copies font and material from the station name label so the text matches the panel.
        /// </summary>
        static TMP_Text NewText(string name, Transform parent, TMP_Text style) { var target = NewRect(name, parent); Stretch(target, 0, 0); var text = target.gameObject.AddComponent<TextMeshProUGUI>(); text.font = style.font; text.fontSharedMaterial = style.fontSharedMaterial; text.fontSize = 16; text.color = new Color(1f, 0.91f, 0.65f); text.alignment = TextAlignmentOptions.Left; text.textWrappingMode = TextWrappingModes.NoWrap; text.richText = false; text.raycastTarget = false; text.margin = Vector4.zero; return text; }
        /// <summary>
        /// Runs only on a language change and queues a refresh, because the localized names being
        /// matched have changed.
        /// </summary>
        void UpdateLanguage() { var current = Localization.instance.GetSelectedLanguage(); if (current == language) return; language = current; placeholder.text = current == "Russian" ? "Поиск..." : "Search..."; if (!Query.IsEmpty) dirty = true; }
        /// <summary>
        /// The left edge is the panel's left plus 85, pushed to 10 units right of the station icon.
        /// Width is capped to end 12 units before the station name's text but is never below 80.
        /// Example: with Width 130 and left at -300, text starting at -200 gives 88, and text
        /// starting at -250 gives 38, which is raised to 80.
        /// </summary>
        void PositionField() {
            var plugin = Plugin.Instance;
            if (plugin == null) return;
            var panel = gui.m_crafting; var left = panel.rect.xMin + 85f;
            if (gui.m_craftingStationIcon != null && gui.m_craftingStationIcon.gameObject.activeSelf) { gui.m_craftingStationIcon.rectTransform.GetWorldCorners(corners); left = Mathf.Max(left, panel.InverseTransformPoint(corners[2]).x + 10f); }
            var label = gui.m_craftingStationName.rectTransform; var center = panel.InverseTransformPoint(label.TransformPoint(label.rect.center)); var width = plugin.Width.Value;
            // Rebuilds the label mesh if needed so textBounds reflects the current text.
            if (gui.m_craftingStationName.havePropertiesChanged) gui.m_craftingStationName.ForceMeshUpdate(false, false);
            var bounds = gui.m_craftingStationName.textBounds;
            if (bounds.size.x > 0f) { var startX = panel.InverseTransformPoint(label.TransformPoint(bounds.min)).x; width = Mathf.Min(width, Mathf.Max(80f, startX - left - 12f)); }
            rect.sizeDelta = new Vector2(width, plugin.Height.Value);
            // x is measured from the panel's left edge, and y from its top, so it is negative
            // below the top.
            rect.anchoredPosition = new Vector2(left - panel.rect.xMin + plugin.OffsetX.Value, center.y - panel.rect.yMax + plugin.OffsetY.Value);
        }
        void OnChanged(string value) { Query = new SearchQuery(value); dirty = true; }
        void RequestFinishEditing() { blockThroughFrame = Time.frameCount + 1; finishEditingRequested = true; }
        /// <summary>
        /// Waits while the EventSystem is mid-selection, because a selection change requested then
        /// would be refused. The flag stays set, so the release is retried next frame.
        /// </summary>
        void ApplyPendingFocusRelease() {
            if (!finishEditingRequested || input == null) return;
            var eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.alreadySelecting) return;
            blockThroughFrame = Time.frameCount + 1;
            if (input != null && input.isFocused) input.DeactivateInputField();
            if (eventSystem != null && eventSystem.currentSelectedGameObject == input.gameObject) eventSystem.SetSelectedGameObject(null);
            finishEditingRequested = false;
        }
        internal void Clear() { if (input == null) return; if (input.isFocused) RequestFinishEditing(); input.SetTextWithoutNotify(""); Query = new SearchQuery(""); dirty = false; }
        /// <summary>
        /// Focus release runs first, even when the inventory is hidden.
        /// </summary>
        void LateUpdate() {
            ApplyPendingFocusRelease();
            if (gui == null || input == null || root == null || !InventoryGui.IsVisible() || !root.activeInHierarchy) return;
            UpdateLanguage(); PositionField();
            // A non-negative craft timer means crafting is in progress. The field is locked and
            // refreshes are deferred until the timer becomes negative.
            var busy = (float)CraftTimer.GetValue(gui) >= 0f; if (input.interactable == busy) input.interactable = !busy;
            if (!dirty || busy || Player.m_localPlayer == null) return;
            dirty = false;
            // The refresh runs once per change and resets the recipe scrollbar value to 1.
            try { Refresh.Invoke(gui, new object[] { false }); if (gui.m_recipeListScroll != null) gui.m_recipeListScroll.value = 1f; }
            catch (Exception error) { Plugin.Report(error); initializationFailed = true; enabled = false; Clear(); root.SetActive(false); if (Current == this) Current = null; }
        }
        void OnDestroy() { if (Current == this) Current = null; if (root != null) Destroy(root); }
    }
    /// <summary>
    /// A query is a set of words, and an item matches when its name contains every word in any
    /// order. Example: "iron sw" gives IRON and SW; "Iron Sword" matches, but "Bronze Sword" does
    /// not because it lacks IRON.
    /// </summary>
    internal sealed class SearchQuery {
        /// <summary>
        /// Strips markup tags from item names before matching.
        /// </summary>
        static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);
        readonly string[] words;
        /// <summary>
        /// A null separator splits on any whitespace, so blank input gives no words and IsEmpty is
        /// true.
        /// </summary>
        internal SearchQuery(string value) { words = Normalize(value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries); }
        internal bool IsEmpty { get { return words.Length == 0; } }
        internal bool Matches(string itemName) { if (IsEmpty) return true; var normalized = Normalize(Tags.Replace(itemName ?? string.Empty, string.Empty)); foreach (var word in words) if (normalized.IndexOf(word, StringComparison.Ordinal) < 0) return false; return true; }
        /// <summary>
        /// FormKC folds compatibility characters such as full-width letters, and upper-casing makes
        /// the match case-insensitive. Ё is folded into Е so both spellings match.
        /// </summary>
        static string Normalize(string value) { return (value ?? string.Empty).Normalize(NormalizationForm.FormKC).ToUpperInvariant().Replace('Ё', 'Е'); }
    }
}
