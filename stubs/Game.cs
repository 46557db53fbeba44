// Stand-in for the game's own classes, which live in the global namespace: the inventory with its
// crafting panel and a craft in progress, recipes, the local player, localization and chat. The
// methods that the plug-in patches are kept from being inlined, or a patch would never run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class Container { }
public class Recipe { public ItemDrop m_item; }
public class ItemDrop { public ItemData m_itemData; }
public class ItemData { public SharedData m_shared; }
public class SharedData { public string m_name; }
public class Player {
    public static Player m_localPlayer;
    public readonly List<Recipe> m_knownRecipes = new();
}
public class Chat {
    public static Chat instance;
    // The chat is closed, so on its own it holds no focus.
    [MethodImpl(MethodImplOptions.NoInlining)] public bool HasFocus() { return false; }
}
public class Localization {
    public static Localization instance;
    readonly Dictionary<(string, string), string> words = new();
    string language = "English";
    public string GetSelectedLanguage() { return language; }
    public void SetLanguage(string name) { language = name; }
    public void AddWord(string languageName, string token, string word) { words[(languageName, token)] = word; }
    // Turns each "$token" into its word in the selected language; a token without one stays.
    public string Localize(string text) { return Regex.Replace(text, @"\$\w+", token => words.TryGetValue((language, token.Value), out var word) ? word : token.Value); }
}
public class InventoryGui : MonoBehaviour {
    public static InventoryGui instance;
    public RectTransform m_crafting;
    public TMP_Text m_craftingStationName;
    public Image m_craftingStationIcon;
    public Button m_tabCraft;
    public Scrollbar m_recipeListScroll;
    public List<Recipe> m_shownRecipes = new();
    float m_craftTimer = -1f;
    bool visible;
    // Builds the crafting panel as the game's prefab holds it: the station icon and name along its top edge.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() {
        instance = this;
        m_crafting = (RectTransform)new GameObject("Crafting", typeof(RectTransform)).transform; m_crafting.SetParent(transform, false); m_crafting.sizeDelta = new Vector2(600f, 400f);
        m_craftingStationIcon = Place<Image>("StationIcon", 20f, -10f, 64f, 64f);
        m_craftingStationName = Place<TextMeshProUGUI>("StationName", 260f, -20f, 300f, 40f); m_craftingStationName.fontSize = 24f; m_craftingStationName.text = "Workbench";
        m_tabCraft = Place<Image>("TabCraft", 20f, -80f, 100f, 30f).gameObject.AddComponent<Button>();
        m_recipeListScroll = Place<Scrollbar>("RecipeListScroll", 570f, -120f, 20f, 260f);
    }
    T Place<T>(string name, float x, float y, float width, float height) where T : Component {
        var target = (RectTransform)new GameObject(name, typeof(RectTransform)).transform; target.SetParent(m_crafting, false);
        target.anchorMin = target.anchorMax = target.pivot = new Vector2(0f, 1f); target.anchoredPosition = new Vector2(x, y); target.sizeDelta = new Vector2(width, height);
        return target.gameObject.AddComponent<T>();
    }
    void OnDestroy() { if (instance == this) instance = null; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Show(Container container, int activeGroup) { visible = true; UpdateCraftingPanel(false); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Hide() { visible = false; }
    public static bool IsVisible() { return instance != null && instance.visible; }
    [MethodImpl(MethodImplOptions.NoInlining)] void UpdateCraftingPanel(bool focusView) { if (Player.m_localPlayer != null) UpdateRecipeList(new List<Recipe>(Player.m_localPlayer.m_knownRecipes)); }
    [MethodImpl(MethodImplOptions.NoInlining)] void UpdateRecipeList(List<Recipe> recipes) { m_shownRecipes = recipes; }
    // A craft runs for three frames; the timer stays below 0 while none runs.
    public void OnCraftPressed() { m_craftTimer = 0f; }
    void Update() { if (m_craftTimer >= 0f && ++m_craftTimer > 3f) m_craftTimer = -1f; }
}
