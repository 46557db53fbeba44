/*
 * Drives the plug-in through Host the way a player would. Each hosted test writes a settings file,
 * builds a host with five recipes and opens the inventory. Each Act then runs one stub engine
 * frame after its action, so every assertion sees the state at the end of that frame. Dispose
 * tears down whatever the stubs keep in static fields. The SearchQuery test uses no host, so
 * Dispose has nothing to undo there.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using WorkbenchCraftSearch;
using Xunit;
// Each test hosts the plug-in through the example's host and unloads it afterwards. The plug-in keeps
// static state, so the tests stay in this one class, which xunit runs one test at a time.
public sealed class PluginTests : IDisposable {
    /// <summary>
    /// The same relative path the BepInEx stub's ConfigFile reads, under the working directory.
    /// </summary>
    const string ConfigPath = "BepInEx/config/" + Plugin.Id + ".cfg";
    /// <summary>
    /// The closing ";;" line gives a recipe with no item, so an unfiltered list has 5 entries. That
    /// is what the checks for 5 below stand for.
    /// </summary>
    static readonly string[] Recipes = { "$item_sword_iron;Iron sword;Железный меч", "$item_sword_bronze;Bronze sword;Бронзовый меч", "$item_axe_iron;Iron axe;Железный топор", "$item_yule_tree;Yule tree;Ёлка", ";;" };
    Host host;
    /// <summary>
    /// The stub engine keeps live behaviours in a static list. Without these Destroy calls, the old
    /// inventory and event system would keep getting Update in later tests. Destroying the
    /// inventory also clears InventoryGui.instance through its OnDestroy.
    /// </summary>
    public void Dispose() { if (host == null) return; host.Act("unload"); UnityEngine.Object.Destroy(host.Inventory.gameObject); UnityEngine.Object.Destroy(EventSystem.current.gameObject); }
    /// <summary>
    /// The file must exist before the Host is built, because the plug-in reads its settings when it
    /// loads. Every file starts with [Appearance], so the lines passed in land in that section, and
    /// an empty string leaves all defaults.
    /// </summary>
    void Open(string settings = "") { Directory.CreateDirectory("BepInEx/config"); File.WriteAllText(ConfigPath, "[Appearance]\n" + settings); host = new Host(Recipes); host.Act("open"); }
    RectTransform FieldRect => (RectTransform)host.Field.transform;
    static bool KeysBlocked => Chat.instance.HasFocus();

    [Fact]
    public void LoadsWithItsSettingsIntoANewAndAnExistingInventory() {
        // The stub's log writes to the console, so output is captured while loading. The finally
        // block restores the console even if Open throws.
        var log = new StringWriter(); var output = Console.Out; Console.SetOut(log);
        try { Open("Width = 100\nHeight = 99"); } finally { Console.SetOut(output); }
        Assert.Contains("WorkbenchCraftSearch 1.0.2 loaded.", log.ToString());
        Assert.Equal(new Vector2(100f, 40f), FieldRect.sizeDelta);
        // Unloading and loading again brings a new plug-in into an inventory that already exists,
        // and a field must appear in it.
        host.Act("unload"); host.Act("load");
        Assert.NotNull(host.Field);
    }

    [Fact]
    public void PlacesTheFieldRightOfTheStationIcon() {
        Open("OffsetX = 5\nOffsetY = 3");
        Assert.Equal(new Vector2(130f, 28f), FieldRect.sizeDelta);
        Assert.Equal(new Vector2(99f, -37f), FieldRect.anchoredPosition);
    }

    [Fact]
    public void FiltersAsThePlayerTypes() {
        Open(); host.Act("type iron sw");
        Assert.Equal(new[] { "Iron sword" }, host.Shown); Assert.Equal(1f, host.Inventory.m_recipeListScroll.value);
        host.Act("type SWORD");
        Assert.Equal(new[] { "Iron sword", "Bronze sword" }, host.Shown);
        // A query of spaces counts as empty, so all 5 recipes come back.
        host.Act("type  ");
        Assert.Equal(5, host.Shown.Count());
    }

    [Fact]
    public void FollowsThePlayersLanguage() {
        // The field still holds "sword" while the names turn Russian, so nothing matches any more.
        Open(); host.Act("type sword"); host.Act("language Russian");
        Assert.Equal("Поиск...", ((TMPro.TMP_Text)host.Field.placeholder).text); Assert.Empty(host.Shown);
        host.Act("type ЕЛКА");
        Assert.Equal(new[] { "Ёлка" }, host.Shown);
    }

    [Fact]
    public void HoldsInputAndRefreshesWhileACraftRuns() {
        // The stub's craft timer is 0 after "craft", then counts 1, 2 and 3 over the frames of
        // "craft", "type axe" and "language Russian". In the frame of "wait 1" it passes 3 and
        // goes back to -1, so the held refresh with "sword" runs only then.
        Open(); host.Act("type sword"); host.Act("craft"); host.Act("type axe");
        // A field that takes no input cannot be selected in the stub event system, so typing "axe"
        // never reached it.
        Assert.False(host.Field.interactable); Assert.Equal("sword", host.Field.text);
        host.Act("language Russian");
        Assert.Equal(2, host.Shown.Count());
        host.Act("wait 1");
        Assert.Empty(host.Shown); Assert.True(host.Field.interactable);
    }

    [Fact]
    public void BlocksGameKeysWhileFocusedAndOneFrameAfter() {
        Open(); host.Act("type axe");
        Assert.True(KeysBlocked);
        host.Act("enter");
        Assert.False(host.Field.isFocused); Assert.True(KeysBlocked);
        host.Act("wait 1");
        Assert.True(KeysBlocked);
        host.Act("wait 1");
        Assert.False(KeysBlocked);
    }

    [Fact]
    public void ClosingEmptiesTheFieldWithoutARefresh() {
        Open(); host.Act("type axe"); host.Act("close");
        // The stub's Show rebuilds the list but never touches the scrollbar, so .5 surviving the
        // reopen shows that nothing else moved it.
        host.Inventory.m_recipeListScroll.value = .5f;
        host.Act("open");
        Assert.Equal("", host.Field.text); Assert.Equal(5, host.Shown.Count()); Assert.Equal(.5f, host.Inventory.m_recipeListScroll.value);
    }

    [Fact]
    public void UnloadingRemovesTheFieldAndEveryPatch() {
        Open(); host.Act("type axe"); host.Act("unload"); host.Act("open");
        Assert.Null(host.Field); Assert.Equal(5, host.Shown.Count()); Assert.False(KeysBlocked);
        // Plug-in Id doubles as the Harmony id here.
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));
    }

    [Fact]
    public void SearchQueryNeedsEveryWordInAnyOrderAfterFolding() {
        // Markup inside a name is ignored, and the query words may come in any order.
        Assert.True(new SearchQuery("sw IRON").Matches("Iron <b>sw</b>ord"));
        Assert.False(new SearchQuery("iron axe").Matches("Iron sword"));
        Assert.True(new SearchQuery("ЕЛКА").Matches("ёлка"));
        // Full-width letters fold to their plain forms.
        Assert.True(new SearchQuery("ｓｗｏｒｄ").Matches("Sword"));
        Assert.True(new SearchQuery(" \t").IsEmpty);
    }

    [Fact]
    public void WidthStopsBeforeTheStationNameButNeverUnder80() {
        Open("Width = 200");
        Assert.Equal(154f, FieldRect.sizeDelta.x);
        // In the stub panel the station name starts at x 260. Moving it to 150 leaves less room
        // than 80, and the new width shows after one frame.
        host.Inventory.m_craftingStationName.rectTransform.anchoredPosition = new Vector2(150f, -20f); host.Act("wait 1");
        Assert.Equal(80f, FieldRect.sizeDelta.x);
    }

    [Fact]
    public void HeldRefreshRunsOnceThereIsALocalPlayer() {
        // With no local player, the stub's UpdateCraftingPanel does nothing, so typing leaves the
        // full list in place until the player is back.
        Open(); var player = Player.m_localPlayer; Player.m_localPlayer = null;
        host.Act("type axe");
        Assert.Equal(5, host.Shown.Count());
        Player.m_localPlayer = player; host.Act("wait 1");
        Assert.Equal(new[] { "Iron axe" }, host.Shown);
    }

    [Fact]
    public void RebuiltFieldKeepsItsText() {
        Open(); host.Act("type axe");
        // The new m_crafting has no field under it until "open" runs, and the field made there
        // still has the typed text.
        host.Inventory.m_crafting = (RectTransform)new GameObject("Crafting", typeof(RectTransform)).transform; host.Act("open");
        Assert.Equal("axe", host.Field.text); Assert.Equal(new[] { "Iron axe" }, host.Shown);
    }
}
