/*
 * Builds the game's four scenes in code and registers each builder by scene name with Host. Each
 * builder uses Build to make one GameObject per game component, and Add loads that component's
 * Data/<Type>.json values and the time server's addresses into it. The builder then sets the
 * components' private serialized fields by reflection: child objects, prefabs, rows of UI
 * elements, and buttons wired to the methods they call. Order matters: StartTimeServer must run
 * before any builder, because Add reads ServerUrl. Popups are made before Finish, so that what
 * fills them ends up inside them. Finish then dresses, fills and closes everything, and a few
 * objects are hidden afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The host's scene builders: what the game's scene files and prefabs would hold, built in code.
public static class Scenes
{
    /// <summary>
    /// Covers public and private instance fields, since most of the fields being set are private
    /// serialized ones.
    /// </summary>
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Empty until StartTimeServer runs. Add copies it into every timeUrl and checkUrl field it
    /// finds.
    /// </summary>
    public static string ServerUrl;

    /// <summary>
    /// Each name becomes an empty AudioClip of that name in Sound's clips.
    /// </summary>
    static readonly string[] clipNames =
    {
        "Bonus", "Boost", "Build", "Card Deal", "Card Reward", "Collect", "Explosion", "Notification", "Paper",
        "Popup", "Purchased", "Rewarded", "Upgrade"
    };

    public static TimeServer StartTimeServer()
    {
        var server = new TimeServer();
        server.Start();
        ServerUrl = server.Url;
        return server;
    }

    /// <summary>
    /// The names are the ones the game and Player.Start load, such as "Splash".
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("Splash", BuildSplash);
        Host.RegisterScene("Main", BuildMain);
        Host.RegisterScene("Mission", BuildMission);
        Host.RegisterScene("Events", BuildEvents);
    }

    static void BuildSplash()
    {
        var objects = Build(typeof(Database), typeof(_Database), typeof(RemoteController), typeof(Sound), typeof(Tracking),
            typeof(GalriTraUtils), typeof(InAppPurchase), typeof(Splash));
        Set(objects[typeof(Sound)], "clips", clipNames.Select(n => new AudioClip { name = n }).ToArray());
    }

    /// <summary>
    /// Builds the main scene. Fields that Dress would otherwise fill, such as buttons, popups, rows
    /// and prefabs, are set here before Finish. Hiding objects and setting fields that point at
    /// popup contents happen after it.
    /// </summary>
    static void BuildMain()
    {
        var objects = Build(typeof(Controller), typeof(Model), typeof(Setting), typeof(Graphic), typeof(Shop), typeof(Boost), typeof(Gacha),
            typeof(Rating), typeof(Manager), typeof(WorldMap), typeof(Elevator), typeof(Warehouse), typeof(Inventory), typeof(DailyGifts),
            typeof(Environment), typeof(_CollectGift), typeof(DailyMission), typeof(SkillBuilder), typeof(EventController),
            typeof(Collectible), typeof(PigletGift), typeof(PopupShow), typeof(PopupData), typeof(Recollect), typeof(Notify),
            typeof(Confirm), typeof(Network), typeof(MoreGame), typeof(SCBonus));
        Camera();
        var controller = objects[typeof(Controller)];
        var graphic = objects[typeof(Graphic)];
        // Makes the barrier point, which Barrier below builds on, so this must come first.
        Position(controller, "barrier", new Vector3(0, -2, 0));
        Set(controller, "mineShaftPrefab", MineShaftPrefab(typeof(MineShaft), typeof(Miner)));
        // Puts five fences 10 units apart below the barrier: i = 1 gives y = -12, and i = 5 gives
        // y = -52.
        Set(controller, "fenceGroup", Enumerable.Range(1, 5).Select(i => Fence<Fence>(new Vector3(0, -2 - 10 * i, 0))).ToArray());
        // Wire dresses each fence first, so its empty unlockButton field gets a GUIButton child
        // before the listener is added.
        foreach (var fence in Get<Fence[]>(controller, "fenceGroup"))
            Wire(fence, "unlockButton", "UnlockWithCash");
        // The super cash price sits two levels under the barrier's price label, so it hides along
        // with the barrier.
        var superCashPrice = Child(Child(Barrier(controller, "UnlockMineShaftWithCash", "unlockPriceLabel"), "Super Cash Price"), "unlockSuperCash",
            typeof(TMPro.TextMeshPro));
        Set(controller, "unlockSuperCash", superCashPrice.GetComponent<TMPro.TextMeshPro>());
        Upgrades(graphic, controller);
        Collect(graphic, controller);
        Position(objects[typeof(Elevator)], "cabin", Vector3.zero);
        var warehouse = objects[typeof(Warehouse)];
        Position(warehouse, "exploitedPoint", new Vector3(1, 0.5f, 0));
        Position(warehouse, "gatheringPoint", new Vector3(5, 0.5f, 0));
        Set(warehouse, "transporterPrefab", Prefab("Transporter", typeof(Transporter)));
        Set(objects[typeof(_CollectGift)], "item", Prefab("Gift", typeof(_GiftItem)));
        Managers(objects[typeof(Manager)], graphic, typeof(ProfileItem), typeof(OverviewItem));
        var pig = objects[typeof(PigletGift)];
        Set(pig, "pig", Child(pig.gameObject, "Pig", typeof(GUIButton)).GetComponent<GUIButton>());
        // The "Pig" object just made is the piglet's first child, so the pig starts hidden.
        pig.transform.GetChild(0).gameObject.SetActive(false);
        // An inventory row is three labels and a button, in that child order.
        Set(objects[typeof(Inventory)], "itemPrefab", Row(Host.Prefab("InventoryItem"), typeof(Text), typeof(Text), typeof(Text), typeof(Button)));
        // The dotted path reaches a field inside Shop's superCashAds value, and Set writes that
        // value back into Shop.
        OnClick(objects[typeof(Shop)], "superCashAds.watchAdsButton", Popup(graphic, "shopPopup"), Handler(objects[typeof(Shop)], "WatchAdsToGetSuperCash"));
        OnClick(objects[typeof(DailyGifts)], "collectButton", Popup(graphic, "dailyGiftPopup"), Handler(objects[typeof(DailyGifts)], "CollectGift"));
        Booths(objects[typeof(Shop)], "superCashBooth", 4);
        Booths(objects[typeof(Shop)], "purchasedBooth", 6);
        Days(objects[typeof(DailyGifts)]);
        Floors(objects[typeof(SkillBuilder)]);
        OnClick(objects[typeof(SkillBuilder)], "buildButton", Popup(graphic, "skillBuilderPopup"), Handler(objects[typeof(SkillBuilder)], "Build"));
        Set(objects[typeof(SkillBuilder)], "openAnimate",
            Child(objects[typeof(SkillBuilder)].gameObject, "openAnimate", typeof(RectTransform), typeof(Animation)).GetComponent<Animation>());
        Events((EventController)objects[typeof(EventController)]);
        Items(objects[typeof(Gacha)], "properties", 9);
        Items(objects[typeof(WorldMap)], "mineItems", 5, Popup(graphic, "worldMap"));
        Items(objects[typeof(Collectible)], "skinItems", 3);
        var dailyMission = (DailyMission)objects[typeof(DailyMission)];
        Items(dailyMission, "missionElement", 3, Popup(graphic, "dailyMissionPopup"));
        for (var i = 0; i < 3; i++)
        {
            // Copies the loop variable, so each listener starts its own mission. Without the copy,
            // all three closures would share i and see 3.
            var index = i;
            Get<DailyMission.MissionElement[]>(dailyMission, "missionElement")[i].startButton.onClick.AddListener(() => dailyMission.StartMission(index));
        }
        // The fences are not in objects, so they are added here so that they get dressed and
        // filled too.
        Finish(objects.Values.Concat(Get<Fence[]>(controller, "fenceGroup")));
        Get<GameObject>(objects[typeof(WorldMap)], "prestigePopup").SetActive(false);
        // Points EventController at the same world map popup that Items filled above.
        Set(objects[typeof(EventController)], "worldMap", Get(graphic, "popup.worldMap"));
        Effects(graphic);
        Steps(graphic);
        Get<GameObject>(dailyMission, "dailyMissionButton").SetActive(false);
        Panels(objects[typeof(Manager)], objects[typeof(Shop)], objects[typeof(Gacha)], objects[typeof(EventController)], objects[typeof(Confirm)]);
    }

    // The manager, shop and chest popups' closed dialogs and panels, as the scene file holds them.
    static void Panels(Component manager, Component shop, Component gacha, Component events, Component confirm)
    {
        // Gacha's event reward becomes the events' reward popup, so closing "eventReward" in the
        // list below hides that shared object.
        Set(gacha, "eventReward", Get(events, "rewardPopup"));
        Closed(manager, "overlay", "confirmPopup");
        // Dotted entries such as "superCashAds.available" read through a value held in the
        // component, and each one must hold a GameObject.
        foreach (var (owner, field) in new[] { (shop, "chestInfoPopup"),
            (shop, "chestInfoOverlay"), (shop, "superCashAds.available"), (shop, "superCashAds.unavailable"), (gacha, "eventReward"),
            (gacha, "closeButton"), (gacha, "shineEffect"), (confirm, "confirmPopup"), (events, "overlay"), (events, "eventPopup"),
            (events, "eventPackPopup"), (events, "loadingFake.screen") })
            Get<GameObject>(owner, field).SetActive(false);
    }

    // A popup of the scene's graphic, made before the scene fill so that what stands in it is built inside it (and hidden while it is closed).
    static GameObject Popup(Component graphic, string name)
    {
        // For "shopPopup", this makes a child of the graphic named shopPopup and stores it in
        // graphic.popup.shopPopup. Finish later closes all of that popup value's GameObject
        // fields.
        var popup = Child(graphic.gameObject, name);
        Set(graphic, "popup." + name, popup);
        return popup;
    }

    // A button inside a popup (a GameObject field holds the button's object), with what the inspector's OnClick entry would call.
    static void OnClick(object owner, string path, GameObject popup, UnityEngine.Events.UnityAction call)
    {
        // The button's object is named after the whole path, for example
        // "collectPopup.claimButton", inside the popup.
        var button = Child(popup, path, typeof(Button)).GetComponent<Button>();
        var dot = path.LastIndexOf('.');
        // Finds the value that holds the last field so that the field's type can be checked. With
        // no dot, Substring(dot + 1) is the whole path and the owner holds the field.
        var holder = dot < 0 ? owner : Get(owner, path.Substring(0, dot));
        Set(owner, path, holder.GetType().GetField(path.Substring(dot + 1), All).FieldType == typeof(GameObject) ? button.gameObject : button);
        button.onClick.AddListener(call);
    }

    static UnityEngine.Events.UnityAction Handler(Component component, string method)
    {
        // Binds the named parameterless method on that component and throws if no such method
        // exists.
        return (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), component, method);
    }

    // The three upgrade popups' upgrade buttons.
    static void Upgrades(Component graphic, Component mine)
    {
        foreach (var part in new[] { "MineShaft", "Elevator", "Warehouse" })
        {
            // "MineShaft" gives "mineShaftPopup", whose upgradeButton calls UpgradeMineShaft.
            var popup = char.ToLower(part[0]) + part.Substring(1) + "Popup";
            OnClick(graphic, popup + ".upgradeButton", Popup(graphic, popup), Handler(mine, "Upgrade" + part));
        }
    }

    // The offline cash popup's claim (after the ad, shown by the game) and double buttons.
    static void Collect(Component graphic, Component mine)
    {
        var popup = Popup(graphic, "collectPopup");
        OnClick(graphic, "collectPopup.claimButton", popup, Handler(mine, "CollectIdleCash"));
        OnClick(graphic, "collectPopup.doubleButton", popup, Handler(mine, "DoubleIdleCashReward"));
        // The claim button starts hidden, and the game shows it after the ad.
        Get<GameObject>(graphic, "collectPopup.claimButton").SetActive(false);
    }

    // A row of children, one component each (null: a plain object).
    static GameObject Row(GameObject root, params Type[] children)
    {
        // Makes the root a UI element so that rows lay out as the game expects.
        if (!(root.transform is RectTransform))
            root.AddComponent<RectTransform>();
        for (var i = 0; i < children.Length; i++)
            Child(root, "Child " + i, children[i] == null ? new Type[0] : new[] { children[i] });
        return root;
    }

    // A shop booth: its value, its icon (child 1 of child 1) and its price.
    static void Booths(Component shop, string field, int count)
    {
        Set(shop, field, Enumerable.Range(0, count).Select(i =>
        {
            // A booth's children are a Text, then the icon holder, whose child 1 gets the Image,
            // then the price holder, which gets a Text.
            var booth = Row(Child(shop.gameObject, field + " " + i), typeof(Text), null, null);
            Row(booth.transform.GetChild(1).gameObject, null, typeof(Image));
            Row(booth.transform.GetChild(2).gameObject, typeof(Text));
            return booth;
        }).ToArray());
    }

    // The seven days: each gift an image with its count, the last child the collected mark; day 7 holds three gifts.
    static void Days(Component dailyGifts)
    {
        Set(dailyGifts, "daysItem", Enumerable.Range(0, 7).Select(i =>
        {
            // Days 1 to 6 get a plain object and one Image. Day 7 gets three Images. Every Image
            // child then gets a count Text, and "Collected" is added last.
            var day = Row(Child(dailyGifts.gameObject, "Day " + (i + 1)), i < 6 ? new Type[] { null, typeof(Image) } : new[] { typeof(Image), typeof(Image), typeof(Image) });
            for (var j = i < 6 ? 1 : 0; j < day.transform.childCount; j++)
                Row(day.transform.GetChild(j).gameObject, typeof(Text));
            Child(day, "Collected");
            return day;
        }).ToArray());
    }

    // The prestige tower's floors: each its label and its lock.
    static void Floors(Component skillBuilder)
    {
        // Makes eleven floors, "Floor 0" to "Floor 10". Each has an Image, a Button and an
        // Animation, with a Text label first and a plain lock object second.
        Set(skillBuilder, "floors", Enumerable.Range(0, 11).Select(i =>
            Row(Child(skillBuilder.gameObject, "Floor " + i, typeof(Image), typeof(Button), typeof(Animation)), typeof(Text), null)).ToArray());
    }

    // The event popup's missions and rewards, laid out as EventController reads them.
    static void Events(EventController events)
    {
        var holder = events.gameObject;
        Set(events, "remainingTime", new[] { Child(holder, "Remaining Time", typeof(Text)).GetComponent<Text>() });
        Set(events, "eventPack", new[] { Child(holder, "Event Pack") });
        Set(events, "eventPopup", Child(holder, "eventPopup"));
        Set(events, "rewardPopup", Child(holder, "rewardPopup"));
        // Each of the three event rows sits in the event popup. Child 3 is its select button,
        // child 0 gets an "On Going" mark and child 2 holds a "Points" Text. The lambda's i is a
        // parameter of each Select call, so each button keeps its own index.
        Set(events, "eventItems", Enumerable.Range(0, 3).Select(i =>
        {
            var item = Row(Child(Get<GameObject>(events, "eventPopup"), "Event " + i), null, null, null, typeof(Button));
            item.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => events.SelectEventMine(i));
            Child(item.transform.GetChild(0).gameObject, "On Going");
            Row(Child(item.transform.GetChild(2).gameObject, "Points"), typeof(Text));
            return item;
        }).ToArray());
        Set(events, "rewardItems", Enumerable.Range(0, 5).Select(i =>
        {
            // Each of the five reward rows sits in the reward popup. Child 1 is its claim button,
            // child 0 holds a Text, child 2 starts hidden and child 3 holds an Image with a Text
            // inside.
            var item = Row(Child(Get<GameObject>(events, "rewardPopup"), "Reward " + i), null, typeof(Button), null, null);
            item.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => events.ClaimReward(i));
            Row(item.transform.GetChild(0).gameObject, typeof(Text));
            item.transform.GetChild(2).gameObject.SetActive(false);
            Row(Row(item.transform.GetChild(3).gameObject, typeof(Image)).transform.GetChild(0).gameObject, typeof(Text));
            return item;
        }).ToArray());
    }

    // An array of blank UI elements (GameObjects, components, or structs of them).
    static void Items(Component owner, string field, int count, GameObject parent = null)
    {
        var info = owner.GetType().GetField(field, All);
        // Makes an array of the field's element type, such as GameObject, Button or a struct, so
        // SetValue matches the field.
        var items = Array.CreateInstance(info.FieldType.GetElementType(), count);
        for (var i = 0; i < count; i++)
            items.SetValue(Blank(items.GetType().GetElementType(), field + " " + i, parent ?? owner.gameObject), i);
        info.SetValue(owner, items);
    }

    static object Blank(Type type, string name, GameObject parent)
    {
        if (type == typeof(GameObject))
            return Child(parent, name);
        if (typeof(Component).IsAssignableFrom(type))
            return Child(parent, name, type).GetComponent(type);
        // Unity objects other than GameObjects and components, such as sprites, are left null.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            return null;
        // A struct or class is created with its parameterless constructor. Only its Unity-object
        // fields are filled, with names like "missionElement 0.startButton".
        var value = Activator.CreateInstance(type);
        foreach (var field in type.GetFields(All))
            if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
                field.SetValue(value, Blank(field.FieldType, name + "." + field.Name, parent));
        return value;
    }

    // The upgrade popups' values show their rise.
    static void Effects(Component graphic)
    {
        foreach (var popup in new[] { "mineShaftPopup", "elevatorPopup", "warehousePopup" })
        {
            var values = Get(graphic, popup);
            // Reads public fields only, and bonus labels get no rise effect.
            foreach (var field in values.GetType().GetFields().Where(f => f.FieldType == typeof(Text) && !f.Name.StartsWith("bonus")))
                ((Text)field.GetValue(values)).gameObject.AddComponent<UpgradeEffect>();
        }
    }

    static void BuildMission()
    {
        // The mission scene follows the same order as the main scene, with its own component types
        // and a box prefab in place of the transporter.
        var objects = Build(typeof(_Controller), typeof(_System), typeof(_Configuration), typeof(_Graphic), typeof(_Manager),
            typeof(_Elevator), typeof(_Warehouse), typeof(_Boost), typeof(Notify));
        Camera();
        var controller = objects[typeof(_Controller)];
        var graphic = objects[typeof(_Graphic)];
        Position(controller, "barrier", new Vector3(0, -2, 0));
        Set(controller, "barrierGroup", new[] { Child(controller.gameObject, "Barrier 10"), Child(controller.gameObject, "Barrier 15") });
        Set(controller, "mineShaftPrefab", MineShaftPrefab(typeof(_MineShaft), typeof(_Miner)));
        Position(objects[typeof(_Elevator)], "cabin", Vector3.zero);
        Position(objects[typeof(_Warehouse)], "exploitedPoint", new Vector3(1, 0.5f, 0));
        Position(objects[typeof(_Warehouse)], "gatheringPoint", new Vector3(5, 0.5f, 0));
        Set(objects[typeof(_Warehouse)], "boxPrefab", Prefab("Box", typeof(_Box)));
        Managers(objects[typeof(_Manager)], graphic, typeof(_ProfileItem), typeof(_OverviewItem));
        // The unlock button's method here is UnlockMineShaft.
        Barrier(controller, "UnlockMineShaft", "unlockPriceText");
        Upgrades(graphic, controller);
        OnClick(graphic, "completePopup.rewardButton", Popup(graphic, "completePopup"), Handler(controller, "DoubleReward"));
        Finish(objects.Values);
        Steps(graphic);
        // Closes the manager's overlay and confirm popup after Finish, as they are not inside a
        // popup value.
        Closed(objects[typeof(_Manager)], "overlay", "confirmPopup");
    }

    static void BuildEvents()
    {
        // The event mine's scene, laid out higher than the others.
        var objects = Build(typeof(_Events), typeof(_EventSystem), typeof(_EventConfiguration), typeof(_EventBoost), typeof(_EventGraphic),
            typeof(_EventManager), typeof(_EventElevator), typeof(_EventWarehouse), typeof(_CollectGift), typeof(_Recollect), typeof(Notify));
        Camera();
        var events = objects[typeof(_Events)];
        var graphic = objects[typeof(_EventGraphic)];
        Position(events, "barrier", new Vector3(0, -3, 0));
        Set(events, "barrierGroup", new[] { Child(events.gameObject, "Barrier 10"), Child(events.gameObject, "Barrier 15") });
        Set(events, "mineShaftPrefab", MineShaftPrefab(typeof(_EventMineShaft), typeof(_EventMiner)));
        // Three fences 6 units apart: y = -6, -12 and -18.
        Set(events, "fenceGroup", Enumerable.Range(1, 3).Select(i => Fence<_EventFence>(new Vector3(0, -6 * i, 0))).ToArray());
        // The elevator and warehouse are placed directly rather than at the origin. The
        // warehouse's points are then placed in world space around it.
        objects[typeof(_EventElevator)].transform.position = new Vector3(-4, 3, 0);
        var warehouse = objects[typeof(_EventWarehouse)];
        warehouse.transform.position = new Vector3(0, 3, 0);
        Position(warehouse, "gatheringPoint", new Vector3(4, 3, 0));
        Position(warehouse, "exploitedPoint", new Vector3(-3, 3, 0));
        // The event transporter prefab has only its Body child and no game component.
        Set(warehouse, "transporterPrefab", Prefab("Transporter"));
        Set(objects[typeof(_CollectGift)], "item", Prefab("Gift", typeof(_GiftItem)));
        Managers(objects[typeof(_EventManager)], graphic, typeof(_EventProfileItem), typeof(_EventOverviewItem));
        Barrier(events, "UnlockMineShaft", "unlockPriceText");
        Upgrades(graphic, events);
        Collect(graphic, events);
        Finish(objects.Values.Concat(Get<_EventFence[]>(events, "fenceGroup")));
        Steps(graphic);
        Closed(objects[typeof(_EventManager)], "overlay", "confirmPopup");
    }

    static T Fence<T>(Vector3 position) where T : Component
    {
        // Goes through Add so that the fence's Data JSON applies too.
        var fence = Add<T>(new GameObject(typeof(T).Name));
        fence.transform.position = position;
        return fence;
    }

    // The unlock button and its price stand on the barrier, so that a closed fence or the last floor hides them.
    static GameObject Barrier(Component mine, string method, string priceLabel)
    {
        // Reads the barrier Transform made by Position, so Position must run on "barrier" first.
        var barrier = Get<Transform>(mine, "barrier").gameObject;
        Set(mine, "unlockButton", Child(barrier, "unlockButton", typeof(GUIButton)).GetComponent<GUIButton>());
        Set(mine, priceLabel, Child(barrier, priceLabel, typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>());
        Wire(mine, "unlockButton", method);
        return barrier;
    }

    // What the inspector's OnClick entry would call.
    static void Wire(Component component, string button, string method)
    {
        // Dress fills a still-empty GUIButton field with a child first. Without it, Get would
        // return null and the listener could not be added.
        Dress(component.gameObject);
        // Adds the listener as persistent, like an OnClick entry set in the inspector.
        Get<GUIButton>(component, button).onClicked.AddPersistentListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
            typeof(UnityEngine.Events.UnityAction), component, method));
    }

    // The camera, with the drag and the notch fix on it.
    static void Camera()
    {
        var camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        Add<FlyCam>(camera);
        Add<RabbitEarFix>(camera);
    }

    // A mine shaft: its crate beside the elevator, the far end its miners walk to, and their prefab.
    static GameObject MineShaftPrefab(Type shaft, Type miner)
    {
        // The child order matters: gatheringPoint is child 0 and exploitedPoint is child 1, as
        // read back below.
        var prefab = Host.Prefab("MineShaft");
        Position(Child(prefab, "gatheringPoint"), new Vector3(1, 0, 0));
        Position(Child(prefab, "exploitedPoint"), new Vector3(5, 0, 0));
        var component = Add(prefab, shaft);
        Set(component, "gatheringPoint", prefab.transform.GetChild(0));
        Set(component, "exploitedPoint", prefab.transform.GetChild(1));
        Set(component, "minerOffset", 0.5f);
        Set(component, "minerPrefab", Prefab("Miner", miner));
        Wire(component, "appointButton", "StartMining");
        // Fills the prefab only after its fields are set and its button is wired.
        Host.Fill(prefab);
        return prefab;
    }

    // A worker or item prefab: its component, and the animated body the game looks up under it.
    static GameObject Prefab(string name, params Type[] types)
    {
        var prefab = Host.Prefab(name);
        // The Body child comes before the given components are added, and before Dress and the
        // fill.
        Child(prefab, "Body", typeof(Animator), typeof(Spine.Unity.SkeletonAnimator));
        foreach (var type in types)
            Add(prefab, type);
        Dress(prefab);
        Host.Fill(prefab);
        return prefab;
    }

    // The manager's prefabs, its hire button in the manager popup, and the overview's rows and button in the overview popup.
    static void Managers(Component manager, Component graphic, Type profileItem, Type overviewItem)
    {
        Set(manager, "profileItem", Prefab("ProfileItem", typeof(RectTransform), profileItem));
        Set(manager, "overviewItem", Prefab("OverviewItem", typeof(RectTransform), overviewItem));
        var overview = Popup(graphic, "overviewPopup");
        Set(manager, "overviewContent", Child(overview, "overviewContent", typeof(RectTransform)).GetComponent<RectTransform>());
        OnClick(manager, "activeButton", overview, Handler(manager, "ActiveAllManager"));
        // HireManager takes an argument, so a parameterless lambda calls it by reflection with
        // false.
        OnClick(manager, "hireButton", Popup(graphic, "managerPopup"), () => manager.GetType().GetMethod("HireManager").Invoke(manager, new object[] { false }));
    }

    // What the scene file holds beyond the scene fill: own buttons, manager spots, boost auras (off), level arrows; then the fill,
    // and every popup starts closed.
    static void Finish(IEnumerable<Component> objects)
    {
        // Runs three separate passes: every object is dressed before any is filled, and all are
        // filled before any popup is closed. ToList takes a snapshot for each pass.
        foreach (var component in objects.ToList())
            Dress(component.gameObject);
        foreach (var component in objects.ToList())
            Host.Fill(component.gameObject);
        foreach (var component in objects.ToList())
            if (component.GetType().GetField("popup", All) is FieldInfo popup && popup.FieldType.IsValueType)
                Closed(popup.GetValue(component));
    }

    static void Dress(GameObject root)
    {
        // Includes inactive children and takes a snapshot, since the loop adds children while it
        // runs.
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
            foreach (var field in component.GetType().GetFields(All).Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
            {
                // Skips fields that already hold a value. A Unity object that compares equal to
                // null still counts as empty.
                if (field.GetValue(component) != null && !(field.GetValue(component) is UnityEngine.Object o && o == null))
                    continue;
                if (field.FieldType == typeof(GUIButton))
                    field.SetValue(component, Child(component.gameObject, field.Name, typeof(GUIButton)).GetComponent<GUIButton>());
                else if (field.Name == "targetManager")
                {
                    // A manager spot is a child named after the field, with a "Manager" child
                    // holding a SkeletonAnimator.
                    var spot = Child(component.gameObject, field.Name);
                    Child(spot, "Manager", typeof(Spine.Unity.SkeletonAnimator));
                    field.SetValue(component, spot);
                }
                else if (field.Name == "boostAura")
                {
                    var aura = Child(component.gameObject, field.Name);
                    aura.SetActive(false);
                    field.SetValue(component, aura);
                }
                else if (field.Name == "levelUpArrows")
                    field.SetValue(component, Enumerable.Range(0, 3).Select(i => Child(component.gameObject, "Arrow " + i)).ToArray());
            }
    }

    // The upgrade popups' step marks (1, 10, 50, max).
    static void Steps(Component graphic)
    {
        foreach (var popup in new[] { "mineShaftPopup", "elevatorPopup", "warehousePopup" })
        {
            // Each popup gets four step marks, "Step 0" to "Step 3".
            var steps = (Transform)Get(graphic, popup + ".upgradeSteps");
            for (var i = 0; i < 4; i++)
                Child(steps.gameObject, "Step " + i);
        }
    }

    static void Position(Component component, string field, Vector3 position)
    {
        // Places a child named after the field at a world position and stores its Transform in
        // that field.
        var transform = Child(component.gameObject, field).transform;
        transform.position = position;
        Set(component, field, transform);
    }

    static void Position(GameObject gameObject, Vector3 position)
    {
        // Sets the position relative to the parent, unlike the other overload, which sets the
        // world position.
        gameObject.transform.localPosition = position;
    }

    static T Get<T>(object target, string path)
    {
        return (T)Get(target, path);
    }

    // One GameObject a component, with its designer values (Data/<Type>.json) and the time server's address.
    static Dictionary<Type, Component> Build(params Type[] types)
    {
        // Each GameObject is named after its type. Listing the same type twice would leave only
        // the last one in the dictionary.
        var objects = new Dictionary<Type, Component>();
        foreach (var type in types)
            objects[type] = Add(new GameObject(type.Name), type);
        return objects;
    }

    static Component Add(GameObject gameObject, Type type)
    {
        var component = gameObject.AddComponent(type);
        // Data values are looked for next to the executable. A missing file leaves the component's
        // defaults.
        var file = Path.Combine(AppContext.BaseDirectory, "Data", type.Name + ".json");
        if (File.Exists(file))
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), component);
        // Set after the JSON, so the time server's addresses replace any stored URL.
        if (type.GetField("timeUrl", All) != null)
            Set(component, "timeUrl", ServerUrl + "/index.php?index=get_time");
        if (type.GetField("checkUrl", All) != null)
            Set(component, "checkUrl", ServerUrl + "/");
        return component;
    }

    static T Add<T>(GameObject gameObject) where T : Component
    {
        return (T)Add(gameObject, typeof(T));
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        // Passing false keeps the child's local position at zero under the parent.
        child.transform.SetParent(parent.transform, false);
        foreach (var type in components)
            child.AddComponent(type);
        return child;
    }

    static void Set(object target, string path, object value)
    {
        var names = path.Split('.');
        var holders = new List<object> { target };
        // Reads each value along the path. For a struct, GetValue returns a boxed copy.
        for (var i = 0; i < names.Length - 1; i++)
            holders.Add(holders[i].GetType().GetField(names[i], All).GetValue(holders[i]));
        holders.Add(value);
        // Writes back from the innermost value outward, so changes to struct copies reach their
        // owner. For example, "popup.shopPopup" sets the boxed popup's shopPopup and then stores
        // that box back into graphic.popup.
        for (var i = names.Length - 1; i >= 0; i--)
            holders[i].GetType().GetField(names[i], All).SetValue(holders[i], holders[i + 1]);
    }

    static object Get(object target, string path)
    {
        // Returns the last field's value. A struct value comes back as a copy, so changing it does
        // not change its owner.
        foreach (var name in path.Split('.'))
            target = target.GetType().GetField(name, All).GetValue(target);
        return target;
    }

    // A popup starts closed, as the scene file holds it.
    static void Closed(object popups, params string[] names)
    {
        // With no names, every GameObject field is closed. Otherwise only the named ones are.
        foreach (var field in popups.GetType().GetFields(All).Where(f => f.FieldType == typeof(GameObject) && (names.Length == 0 || names.Contains(f.Name))))
            ((GameObject)field.GetValue(popups)).SetActive(false);
    }
}
