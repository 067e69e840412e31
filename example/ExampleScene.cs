// The example's scene, built in code as the scene file and prefabs would hold it, with blank
// placeholders for art and sounds; private inspector fields are set as the engine's loader would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build creates every object once, under an inactive root, fills the managers' inspector fields
/// through Set, and only then turns the root on. The static fields below keep the UI pieces that
/// Program reads when it prints each frame's result.
/// </summary>
public static class ExampleScene
{
    /// <summary>
    /// The GameManager that Program's command words call into and that Show reads.
    /// </summary>
    public static GameManager game;
    /// <summary>
    /// These are kept here so Program.Show can read the texts without reaching into the managers'
    /// private fields.
    /// </summary>
    public static Text timerText, carsText, levelText, signText, coinsText;
    public static Image levelProgress;
    public static GameObject winPanel, continuePanel;

    /// <summary>
    /// This is the parent of every template (cars, platforms, ragdolls, message and coin), so it
    /// must be set before Platform, Ragdoll or the prefab Obj calls run.
    /// </summary>
    static Transform prefabs;
    /// <summary>
    /// Every Mat call builds on this shader, so it must be looked up before the first Mat call
    /// below.
    /// </summary>
    static Shader shader;

    public static void Build()
    {
        EngineHost.Reset();
        // The shader is declared to the host under the same name that Shader.Find asks for on the
        // next line.
        EngineHost.DeclareShader("Standard");
        shader = Shader.Find("Standard");
        // Prefabs stay under an inactive parent, so they neither update nor are found.
        prefabs = Obj("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);
        // The scene wakes once it is whole, as a loaded scene does.
        var scene = Obj("Scene", null);
        scene.SetActive(false);
        Transform root = scene.transform;

        // GameManager comes first, so its Start runs before CurrentCarManager's.
        var managerObject = Obj("GameManager", root, default, typeof(AudioSource), typeof(GameManager));
        game = managerObject.GetComponent<GameManager>();

        // The camera starts at (0, 30, -30), the same spot as the "Camera Menu Spot" handed to
        // GameManager below.
        var mainCamera = Add<Camera>("Main Camera", root, new Vector3(0, 30, -30));
        // Camera.main finds a camera by this tag.
        mainCamera.gameObject.tag = "MainCamera";
        var canvas = Obj("Canvas", root, default, typeof(RectTransform)).GetComponent<RectTransform>();
        // One parking material is shared by both platforms' spaces and is also given to
        // GameManager as parkingMaterial.
        Material parking = Mat("Parking"), sky = Mat("Skybox");
        sky.SetColor("_Color1", new Color(0.2f, 0.4f, 0.8f));
        sky.SetColor("_Color2", new Color(0.6f, 0.8f, 1f));
        // These two ragdolls are made once and passed to both GameManager and BoltManager, so both
        // use the same templates.
        GameObject locoRagdoll = Ragdoll("Loco Ragdoll"), cartRagdoll = Ragdoll("Cart Ragdoll");

        GameObject menu = Panel("Main Menu", canvas), overlay = Panel("Overlay", canvas), shop = Panel("Shop", canvas), lose = Panel("Lose Panel", canvas);
        winPanel = Panel("Win Panel", canvas);
        continuePanel = Panel("Continue Panel", canvas);
        // The coins holder at (300, 500) carries coinsText. It is also GameManager's coinsParent
        // and EffectsManager's coinFinalPos.
        var coins = Obj("Coins", canvas, new Vector3(300, 500), typeof(RectTransform));
        coinsText = Ui<Text>("Coins Text", coins.transform);
        timerText = Ui<Text>("Timer", overlay.transform);
        carsText = Ui<Text>("Cars Left", overlay.transform);
        levelText = Ui<Text>("Level Text", canvas);
        levelProgress = Ui<Image>("Level Progress", canvas);
        // The sign text sits under this panel, and Show prints it only while the panel is active
        // in the hierarchy.
        var parkPanel = Ui<Image>("Park Panel", overlay.transform, new Vector3(0, 200));
        signText = Ui<Text>("Park Text", parkPanel.transform);

        var carButtons = new List<Button>();
        // There are nine buttons, one for each entry of carNames below, so button i belongs to car
        // i. Each button has a count text and a background image with the car sprite under it.
        for (int i = 0; i < 9; i++)
        {
            var button = Obj("Car Button " + i, shop.transform, new Vector3(i * 100, 0), typeof(RectTransform), typeof(Button), typeof(AudioSource));
            Ui<Text>("Cars Text", button.transform);
            Ui<Image>("Car Sprite", Ui<Image>("Car Background", button.transform).transform);
            carButtons.Add(button.GetComponent<Button>());
        }

        // The Text sits directly under each prefab root, because Program.Popups finds clones by
        // the name of a text's parent.
        var message = Obj("Message", prefabs, default, typeof(RectTransform), typeof(CanvasGroup));
        Ui<Text>("Text", message.transform);
        var coin = Obj("Coin", prefabs, default, typeof(RectTransform));
        Ui<Text>("Text", coin.transform);

        var parkingTaken = Mat("Parking Taken");
        var levels = Obj("LevelSettings", root, default, typeof(LevelSettings)).GetComponent<LevelSettings>();
        // SummonLevel takes levels[level % 2], so level 0 is A with 3 parkings on a fixed
        // platform, level 1 is B with 2 parkings on a movable platform, and level 2 is A again.
        // Each definition has one platform, so its platform index is always 0.
        levels.levels = new List<LevelDefinition>
        {
            Level(levels, "Level A", 3, Platform("Platform A", false, parking)),
            Level(levels, "Level B", 2, Platform("Platform B", true, parking)),
        };

        var cars = new List<CarDefinition>();
        string[] carNames = { "Hatchback", "Sedan", "Pickup", "Van", "Coupe", "Jeep", "Bus", "Truck", "Bolt Racer" };
        // Costs line up with carNames by index: the Hatchback costs 0 and the Bolt Racer 10000.
        // Both arrays must keep the length of nine that matches the car buttons.
        int[] costs = { 0, 500, 1000, 1500, 2000, 3000, 4000, 5000, 10000 };
        for (int i = 0; i < carNames.Length; i++)
        {
            // Each car template gets the mover, a body and a collider, and an animated Body child.
            var car = Obj(carNames[i], prefabs, default, typeof(TracksMovement), typeof(Rigidbody), typeof(Collider));
            Obj("Body", car.transform, default, typeof(Animator));
            // Only index 8, the Bolt Racer, can destroy trains. The red of destroyColor grows as i
            // / 8, for example 0.5 for the Coupe at i = 4.
            cars.Add(new CarDefinition { prefab = car, name = carNames[i], cost = costs[i], canDestroyTrains = i == 8, sprite = new Sprite { name = carNames[i] }, destroyColor = new Color(i / 8f, 0.2f, 0.2f) });
        }

        // Each name must match a field declared on GameManager's own class. A wrong name makes
        // GetField return null and SetValue throw, and a value of the wrong type makes SetValue
        // throw ArgumentException.
        Set(game, "timer", timerText, "playerCamera", mainCamera, "fadeInScreen", Ui<Image>("Fade Screen", canvas),
            "greenLight", Mat("Green Light"), "orangeLight", Mat("Orange Light"), "redLight", Mat("Red Light"),
            "carRagdoll", Ragdoll("Car Ragdoll"), "skyboxMaterial", sky, "locoRagdoll", locoRagdoll, "cartRagdoll", cartRagdoll,
            "winPanel", winPanel, "continuePanel", continuePanel, "losePanel", lose,
            "centerPosition", Obj("Center", canvas).transform, "topPosition", Obj("Top", canvas, new Vector3(0, 800)).transform,
            "carCountText", carsText, "parkPanel", parkPanel, "parkText", signText,
            "ragdollParent", Obj("Ragdolls", root).transform, "cameraMenuPos", Obj("Camera Menu Spot", root, new Vector3(0, 30, -30)).transform,
            "mainMenuPanel", menu, "mainOverlayPanel", overlay, "shopPanel", shop,
            "shopOutsidePos", Obj("Shop Outside", canvas, new Vector3(0, -900)).transform, "shopInsidePos", Obj("Shop Inside", canvas).transform,
            "coinsParent", coins, "logoImage", Ui<Image>("Logo", menu.transform), "shopImage", Ui<Text>("Shop Image", shop.transform),
            "activeCarBgColor", Color.green, "inactiveCarBgColor", Color.white, "unavailableCarBgcolor", new Color(0.5f, 0.5f, 0.5f),
            "textMessagePrefab", message, "carButtons", carButtons, "musicOnSprite", new Sprite { name = "Music On" }, "musicOffSprite", new Sprite { name = "Music Off" },
            "musicButton", UiButton("Music Button", menu), "carsButton", UiButton("Cars Button", menu), "carsReturnButton", UiButton("Return Button", shop),
            "playButton", UiButton("Play Button", menu), "settingsButton", UiButton("Settings Button", overlay),
            "replayButton", UiButton("Replay Button", lose), "adButton", UiButton("Ad Button", lose),
            "carPrefab", cars[0].prefab, "platformRagDoll", Ragdoll("Platform Ragdoll"), "explosionPrefab", Obj("Explosion", prefabs),
            "parkingTaken", parkingTaken, "parkingMaterial", parking,
            "topColors", new List<Color> { new Color(0.6f, 0.8f, 1f), new Color(1f, 0.7f, 0.5f) },
            "bottomColors", new List<Color> { new Color(0.2f, 0.4f, 0.8f), new Color(0.8f, 0.3f, 0.3f) },
            "carsfx", new AudioClip(), "boom", new AudioClip(), "click", new AudioClip(), "carparked", new AudioClip(),
            "sfxSource", Obj("SFX", managerObject.transform, default, typeof(AudioSource)).GetComponent<AudioSource>(),
            "carQueueParent", Obj("Car Queue", root).transform);

        // The shop buttons and this manager get the same nine definitions in the same order.
        Set(Add<CurrentCarManager>("CurrentCarManager", root), "inGameCoinsDisplay", coinsText, "shopCoinsDisplay", Ui<Text>("Shop Coins", shop.transform),
            "newCarOne", Ui<Image>("New Car Badge", menu.transform), "newCarTwo", Ui<Image>("New Car Badge 2", shop.transform),
            "previewCar", Ui<Image>("Car Preview", menu.transform), "avaialableCars", cars);

        // Panel gives the bolt meter a CanvasGroup, which is handed to BoltManager as
        // mainCanvasGroup.
        var bolt = Panel("Bolt Meter", overlay.transform);
        var indicator = Obj("Bolt Indicator", bolt.transform, default, typeof(RectTransform));
        var timerBar = Obj("Bolt Timer", overlay.transform, default, typeof(RectTransform));
        Set(Obj("BoltManager", root, default, typeof(AudioSource), typeof(BoltManager)).GetComponent<BoltManager>(),
            "activeBoltBgColor", Color.yellow, "inactiveBoltBgColor", new Color(0.3f, 0.3f, 0.3f),
            "trainCartRagdoll", cartRagdoll, "trainLocomotiveRagdoll", locoRagdoll, "mainCanvasGroup", bolt.GetComponent<CanvasGroup>(),
            "boltIndicatorParent", indicator, "mainBoltProgressBar", Ui<Image>("Bolt Bar", indicator.transform),
            "boltSlot1Bg", Ui<Image>("Slot 1", indicator.transform), "boltSlot2Bg", Ui<Image>("Slot 2", indicator.transform), "boltSlot3Bg", Ui<Image>("Slot 3", indicator.transform),
            "boltSlot1Inner", Ui<Image>("Slot 1 Inner", indicator.transform), "boltSlot2Inner", Ui<Image>("Slot 2 Inner", indicator.transform), "boltSlot3Inner", Ui<Image>("Slot 3 Inner", indicator.transform),
            "newBoltSound", new AudioClip(), "boltFinishSound", new AudioClip(),
            "boltTimerProgress", Ui<Image>("Bolt Timer Bar", timerBar.transform), "boltFlashOverlay", Ui<Image>("Bolt Flash", canvas));

        // EffectsManager uses the same message prefab as GameManager. Its UI Camera is a second
        // camera without the MainCamera tag.
        Set(Add<EffectsManager>("EffectsManager", root), "textMessagePrefab", message, "uiCamera", Add<Camera>("UI Camera", root), "mainCanvas", canvas,
            "arrowImage", Obj("Arrow", overlay.transform, default, typeof(RectTransform), typeof(CanvasGroup)), "coinFinalPos", coins.GetComponent<RectTransform>(), "coinPrefab", coin);
        Set(Add<LevelInfoManager>("LevelInfoManager", root), "levelText", levelText, "levelProgressBar", levelProgress);
        Add<EventSystem>("EventSystem", root);
        // Program's "ad" command reaches this component through TapJoyAdVideo.Instance.
        Add<TapJoyAdVideo>("Ads", root);

        // Every field is filled before this line, so no component wakes with an empty reference.
        scene.SetActive(true);
    }

    /// <summary>
    /// A level platform: car start, camera and next-level spots, a queue, three parking tracks and
    /// a loco and a cart on loops that cross the car lanes.
    /// </summary>
    static GameLevel Platform(string name, bool movable, Material parking)
    {
        // The platform is built under the inactive prefabs parent. LevelSettings instantiates
        // copies of it, and all positions below are local to it.
        var level = Obj(name, prefabs, default, typeof(GameLevel)).GetComponent<GameLevel>();
        Transform t = level.transform;
        level.carStartPos = Obj("Car Start", t).transform;
        level.middlePos = Obj("Middle", t, new Vector3(0, 0, 5)).transform;
        level.cameraPos = Obj("Camera Spot", t, new Vector3(0, 15, -12)).transform;
        level.nextLevelPos = Obj("Next Level Spot", t, new Vector3(0, 0, 60)).transform;
        // The queue waits behind the car start at z = -4 and z = -2, and the car start is the
        // platform's origin.
        level.carStartQueuePositions = new[] { Obj("Queue Back", t, new Vector3(0, 0, -4)).transform, Obj("Queue Front", t, new Vector3(0, 0, -2)).transform };
        level.tracks = new RailTrack[3];
        for (int i = 0; i < 3; i++)
        {
            // The lanes are 4 apart: x is -4, 0 and 4 for i = 0, 1 and 2.
            float x = (i - 1) * 4;
            var space = Obj("Parking " + (i + 1), t, new Vector3(x, 0, 10), typeof(Renderer), typeof(RailTrack));
            space.GetComponent<Renderer>().sharedMaterial = parking;
            // Each space's track runs from the car start through (x, 0, 5), where the train loops
            // cross, to the space at (x, 0, 10).
            level.tracks[i] = Track(space, Vector3.zero, new Vector3(x, 0, 5), new Vector3(x, 0, 10));
        }
        // The parking spaces are the track objects themselves, so index i means the same lane in
        // both arrays.
        level.parkingSpaces = level.tracks.Select(track => track.gameObject).ToArray();
        level.spotlight = Add<Light>("Spotlight", t);
        level.barricadeAnimator = Add<Animator>("Barricade", t);
        // A movable platform's ground carries its GroundBehaviour already, since ResetPlatform asks for it first.
        level.platform = Obj("Ground", t, new Vector3(0, -5.47f, 0), movable ? new[] { typeof(Renderer), typeof(GroundBehaviour) } : new[] { typeof(Renderer) });
        level.platform.GetComponent<Renderer>().sharedMaterial = Mat("Ground");
        // The loco and the cart run on loops of the same shape that are separate tracks, and the
        // cart starts 2.5 behind.
        level.trains = new[] { Train("Loco", t, true, -20), Train("Cart", t, false, -22.5f) };
        level.movablePlatform = movable;
        level.platformJumpHeight = 1.5f;
        level.platformJumpTime = 1f;
        level.jumpEaseType = Ease.InOutSine;
        return level;
    }

    // The train's loop runs along z = 5 across the car lanes, then back behind the parking spaces.
    static TracksMovement Train(string name, Transform platform, bool loco, float startX)
    {
        // The loop is a rectangle 32 wide and 20 deep. For startX = -20 its corners are (-20,0,5),
        // (12,0,5), (12,0,25) and (-20,0,25). With isCar false, TracksMovement counts four
        // segments, including the one back to the start.
        var track = Track(Obj(name + " Track", platform, default, typeof(RailTrack)),
            new Vector3(startX, 0, 5), new Vector3(startX + 32, 0, 5), new Vector3(startX + 32, 0, 25), new Vector3(startX, 0, 25));
        var train = Obj(name, platform, new Vector3(startX, 0, 5), typeof(TracksMovement), typeof(Collider)).GetComponent<TracksMovement>();
        train.isCar = false;
        train.isLoco = loco;
        train.track = track;
        // At speed 6, with the default curve, one lap of 104 units takes about 17.3 seconds. A
        // car's default speed is 8.
        train.speed = 6;
        train.GetComponent<Collider>().radius = 1;
        return train;
    }

    // The rail's points are children of the track's object, placed at the given platform positions.
    static RailTrack Track(GameObject trackObject, params Vector3[] points)
    {
        var track = trackObject.GetComponent<RailTrack>();
        // The points are given in platform space. Subtracting the track object's local position
        // places them there, as long as the track object sits directly under the platform without
        // rotation or scale. For example, lane 0's space at (-4,0,10) gets its first point at
        // local (4,0,-10), which is the platform origin.
        track.points = points.Select((p, i) => Obj("Point " + i, trackObject.transform, p - trackObject.transform.localPosition).transform).ToArray();
        return track;
    }

    static LevelDefinition Level(LevelSettings settings, string name, int parkings, GameLevel platform)
    {
        // Each definition is a component on its own child of LevelSettings and holds a single
        // platform.
        var level = Add<LevelDefinition>(name, settings.transform);
        level.numberOfParkings = parkings;
        level.platforms = new[] { platform };
        return level;
    }

    static GameObject Ragdoll(string name)
    {
        var ragdoll = Obj(name, prefabs);
        // Each ragdoll has two bits one unit apart, and each bit gets its own new material.
        for (int i = 0; i < 2; i++)
            Obj("Bit " + i, ragdoll.transform, new Vector3(i, 0, 0), typeof(Renderer), typeof(Rigidbody), typeof(RagdollBit)).GetComponent<Renderer>().sharedMaterial = Mat("Bit");
        return ragdoll;
    }

    static GameObject Obj(string name, Transform parent, Vector3 position = default, params Type[] components)
    {
        // Components are added once the object is under its parent, so they wake with the scene.
        var g = new GameObject(name, components.Where(c => c == typeof(RectTransform)).ToArray());
        g.transform.parent = parent;
        g.transform.localPosition = position;
        foreach (var type in components.Where(c => c != typeof(RectTransform)))
            g.AddComponent(type);
        return g;
    }

    static T Add<T>(string name, Transform parent, Vector3 position = default) where T : Component => Obj(name, parent, position, typeof(T)).GetComponent<T>();
    static T Ui<T>(string name, Transform parent, Vector3 position = default) where T : Component => Obj(name, parent, position, typeof(RectTransform), typeof(T)).GetComponent<T>();
    static GameObject Panel(string name, Transform parent) => Obj(name, parent, default, typeof(RectTransform), typeof(CanvasGroup));
    /// <summary>
    /// A menu button is an Image with an AudioSource and no Button component. The Image is the
    /// value handed to GameManager.
    /// </summary>
    static Image UiButton(string name, GameObject panel) => Obj(name, panel.transform, default, typeof(RectTransform), typeof(Image), typeof(AudioSource)).GetComponent<Image>();
    /// <summary>
    /// Each call makes a new material, so no two calls share one.
    /// </summary>
    static Material Mat(string name) => new Material(shader) { name = name };

    static void Set(object target, params object[] fieldsAndValues)
    {
        // The arguments come in name and value pairs, so an odd count throws on the last i + 1.
        // The lookup uses the target's runtime type, which does not reach private fields declared
        // on a base class.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
            target.GetType().GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fieldsAndValues[i + 1]);
    }
}
