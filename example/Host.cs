// The host's part, and nothing more: loads the plug-in as the loader does, plays the game's side
// with the stand-ins in stubs/, and carries out the player's actions, one engine frame after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using WorkbenchCraftSearch;
/// <summary>
/// Builds the game's side from recipe lines and loads the plug-in. Act then carries out one player
/// action and runs engine frames after it, and Describe reports what the player would see.
/// </summary>
public sealed class Host {
    public readonly InventoryGui Inventory;
    GameObject loader;
    // A recipe line: token;English name;Russian name. An empty token is a recipe whose item is missing.
    public Host(IEnumerable<string> recipes) {
        // Made first, because its Awake sets EventSystem.current, which the "type" action later
        // uses to select the field.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // These singletons must exist before the loop, which fills Localization.instance and
        // Player.m_localPlayer.
        Chat.instance = new Chat(); Localization.instance = new Localization(); Player.m_localPlayer = new Player();
        foreach (var parts in recipes.Select(line => line.Split(';'))) {
            // The recipe joins the known list before the empty-token check, so a ";;" line still
            // counts as a recipe. Its m_item stays null, and Shown names it "(missing item)".
            var recipe = new Recipe(); Player.m_localPlayer.m_knownRecipes.Add(recipe);
            if (parts[0] == "") continue;
            Localization.instance.AddWord("English", parts[0], parts[1]); Localization.instance.AddWord("Russian", parts[0], parts[2]);
            recipe.m_item = new ItemDrop { m_itemData = new ItemData { m_shared = new SharedData { m_name = parts[0] } } };
        }
        // The plug-in is loaded before the inventory exists, so here it meets a new inventory. The
        // "unload" and "load" actions cover an inventory that already exists.
        Load(); Inventory = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    }
    /// <summary>
    /// Each call makes a fresh loader object, and "unload" destroys it together with its Plugin
    /// component.
    /// </summary>
    void Load() { loader = new GameObject("BepInEx_Manager"); loader.AddComponent<Plugin>(); }
    /// <summary>
    /// Looked up anew on every read, so it is null when no input field sits under the current
    /// m_crafting.
    /// </summary>
    public TMP_InputField Field => Inventory.m_crafting.GetComponentInChildren<TMP_InputField>();
    /// <summary>
    /// Names are localized at read time, so a language switch changes them with no list refresh.
    /// </summary>
    public IEnumerable<string> Shown => Inventory.m_shownRecipes.Select(recipe => recipe.m_item == null ? "(missing item)" : Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name));
    public void Act(string action) {
        // Split(' ', 2) keeps the rest whole, so "type iron sw" gives the argument "iron sw". The
        // field is read once, before the action, and one frame follows unless "wait" changes the
        // count.
        var words = action.Split(' ', 2); var argument = words.Length > 1 ? words[1] : ""; var field = Field; var frames = 1;
        switch (words[0]) {
            case "open": Inventory.Show(null, 1); break;
            // The player clicks into the field, then types into it if it took the focus.
            case "type": if (field == null) break; EventSystem.current.SetSelectedGameObject(field.gameObject); if (field.isFocused) field.text = argument; break;
            case "enter": if (field != null && field.isFocused) field.onSubmit.Invoke(field.text); break;
            case "craft": Inventory.OnCraftPressed(); break;
            // "wait 3" runs three frames and "wait 0" runs none. A non-number makes int.Parse
            // throw.
            case "wait": frames = int.Parse(argument); break;
            case "language": Localization.instance.SetLanguage(argument); break;
            case "close": Inventory.Hide(); break;
            case "unload": UnityEngine.Object.Destroy(loader); break;
            case "load": Load(); break;
            default: throw new ArgumentException("Unknown action: " + action);
        }
        // The frames run after the action, so Describe sees the state at the end of the last
        // frame.
        for (var frame = 0; frame < frames; frame++) MonoBehaviour.RunFrame();
    }
    public string Describe() {
        var field = Field; var rect = (RectTransform)field?.transform;
        var list = InventoryGui.IsVisible() ? "recipes: " + string.Join(", ", Shown.DefaultIfEmpty("none")) + ", scrolled to " + Inventory.m_recipeListScroll.value : "inventory closed";
        // An empty field shows its placeholder's text instead, and for that cast the placeholder
        // must be a TMP_Text.
        var search = field == null ? "no field" : $"field: {(field.text == "" ? ((TMP_Text)field.placeholder).text : $"\"{field.text}\"")}, {(field.isFocused ? "" : "not ")}focused, {(field.interactable ? "" : "no ")}input, {rect.sizeDelta.x}x{rect.sizeDelta.y} at {rect.anchoredPosition.x}, {rect.anchoredPosition.y}";
        // The stub's HasFocus returns false, so "blocked" shows only when something has changed
        // that result.
        return $"  {list}\n  {search}\n  game keys {(Chat.instance.HasFocus() ? "blocked" : "free")}";
    }
    static void Main(string[] args) {
        // args[0] is the path of the recipe file, one recipe per line.
        var host = new Host(File.ReadAllLines(args[0]));
        // Reads until the end of input and skips blank lines. Each action is printed, followed by
        // the state after it.
        for (string action; (action = Console.ReadLine()?.Trim()) != null;) if (action != "") { host.Act(action); Console.WriteLine("> " + action + "\n" + host.Describe()); }
    }
}
