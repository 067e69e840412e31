/*
 * Drives the example scene through whole play sessions and checks what the player would see and
 * what gets saved. SceneTest's constructor clears PlayerPrefs and rebuilds the scene, so each test
 * begins from defaults. Tests that seed PlayerPrefs call ExampleScene.Build again before Start, so
 * the new scene is made after the values are written. Time passes only through Program.Run, the
 * pointer through EngineHost.SetPointer, and buttons or keys through Program.Do with a word and an
 * invariant-culture argument. Each test is therefore a fixed script of inputs and waits, followed
 * by asserts on UI text, PlayerPrefs and the game's fields. Parallel runs are turned off for the
 * assembly, so no two scripts interleave.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is static state, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh example scene and empty PlayerPrefs, and plays it as the example
/// program does: frames, the pointer, keys and the game's own button calls.
/// </summary>
public abstract class SceneTest
{
    /// <summary>
    /// PlayerPrefs are cleared before the scene is built, so the game starts from defaults (1000
    /// coins and Level 1, as the first test checks) whatever earlier tests saved.
    /// </summary>
    protected SceneTest()
    {
        PlayerPrefs.DeleteAll();
        ExampleScene.Build();
    }

    protected static GameManager Game => ExampleScene.game;
    protected static CurrentCarManager Cars => CurrentCarManager.Instance;
    /// <summary>
    /// Level asks the game for its current platform on each use, so after a level change or restart
    /// it is the new GameLevel, not one read earlier in the test.
    /// </summary>
    protected static GameLevel Level => Game.GetCurrentPlatform();

    /// <summary>
    /// A single frame step is enough for the scene's start-up to show the menu, as the first test
    /// asserts straight after it.
    /// </summary>
    protected static void Start() => Program.Run(Program.FrameStep);
    protected static void Run(float seconds) => Program.Run(seconds);
    /// <summary>
    /// Numbers become text with the invariant culture, so an argument such as 1 or 0.5 is sent the
    /// same way on every machine; with no argument the word goes out with null.
    /// </summary>
    protected static void Do(string word, object arg = null) => Program.Do(word, arg == null ? null : Convert.ToString(arg, CultureInfo.InvariantCulture));

    protected static void Press(bool down)
    {
        // The two frame steps after setting the pointer let the game see the held or released
        // state before the test asserts; EngineHost.SetPointer on its own, as some tests use,
        // leaves the pointer held through later Run calls.
        EngineHost.SetPointer(down);
        Run(2 * Program.FrameStep);
    }

    /// <summary>Plays until the camera has landed and the trains are past the car lanes.</summary>
    protected static void Play()
    {
        Start();
        // The 5 s that follow are well past the 2.1 s the camera needs to land, as the play test
        // checks.
        Do("play");
        Run(5);
    }

    /// <summary>Sends one car out as the loco crosses its lane.</summary>
    protected static void CrashOneCar()
    {
        Do("play");
        // Each Press adds two frame steps around the 2.5 s wait, and the closing 2 s let the crash
        // finish before callers look at ragdolls or counters.
        Run(2.5f);
        Press(true);
        Press(false);
        Run(2);
    }

    /// <summary>Starts with one car and crashes it; what follows gets the full 40 cars again.</summary>
    protected static void CrashTheOnlyCar()
    {
        // maxCards is set before Start, so the level loads with one car and the crash uses up the
        // last one.
        Game.maxCards = 1;
        Start();
        CrashOneCar();
        Game.maxCards = 40;
    }

    /// <summary>A live object of that name: any shown one, or one of the scene's hidden ones.</summary>
    protected static T Find<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>().Concat(Game.transform.parent.GetComponentsInChildren<T>(true)).FirstOrDefault(c => c.name == name);
    protected static string[] Popups() => Program.Popups();
    /// <summary>
    /// Reaches a non-public instance field declared on the target's runtime type; if the name is
    /// wrong, GetField returns null and the SetValue call throws.
    /// </summary>
    protected static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}

public class GameTests : SceneTest
{
    [Fact]
    public void StartReadsTheSavedGameAndOpensTheMenu()
    {
        // With defaults, the level text is one above a saved Level of 0, coins read 1000, and only
        // the menu panel is up, with the camera at the menu spot.
        Start();
        Assert.Equal("Level 1", ExampleScene.levelText.text);
        Assert.Equal("1000", ExampleScene.coinsText.text);
        Assert.True(Game.mainMenuPanel.activeSelf);
        Assert.False(Game.losePanel.activeSelf || ExampleScene.winPanel.activeSelf || ExampleScene.continuePanel.activeSelf);
        Assert.Equal(Game.cameraMenuPos.position, Camera.main.transform.position);

        // After the prefs are written the scene is rebuilt so the fresh game reads them. Saved
        // Level 1 shows as Level 2 on a movable platform. Car 2 is selected and counts as bought
        // through Car2 = 1. Audio 0 turns the music off, and Bolt 1 restores one bolt.
        PlayerPrefs.SetInt("Level", 1);
        PlayerPrefs.SetInt("Money", 700);
        PlayerPrefs.SetInt("Car", 2);
        PlayerPrefs.SetInt("Car2", 1);
        PlayerPrefs.SetInt("Audio", 0);
        PlayerPrefs.SetInt("Bolt", 1);
        ExampleScene.Build();
        Start();
        Assert.Equal("Level 2", ExampleScene.levelText.text);
        Assert.True(Level.movablePlatform);
        Assert.Equal("700", ExampleScene.coinsText.text);
        Assert.Equal(2, Cars.carIndex);
        Assert.True(Cars.avaialableCars[2].wasBought);
        Assert.All(Level.carQueue, car => Assert.Equal("Pickup(Clone)", car.name));
        Assert.False(Game.musicOn);
        Assert.Equal(1, BoltManager.Instance.numOfBolts);
    }

    [Fact]
    public void PlayFadesTheMenuAndFliesTheCameraToThePlatform()
    {
        Start();
        Do("play");
        Assert.True(Game.mainOverlayPanel.activeSelf && Game.coinsParent.activeSelf);
        // One second in, the menu has faded out while the camera is still on its way; 1.1 s later,
        // 2.1 s in all, the camera sits on the level's camera spot.
        Run(1);
        Assert.False(Game.mainMenuPanel.activeSelf);
        Assert.NotEqual(Level.cameraPos.position, Camera.main.transform.position);
        Run(1.1f);
        Assert.Equal(Level.cameraPos.position, Camera.main.transform.position);
        Assert.True(EffectsManager.Instance.arrowImage.activeSelf);
    }

    [Fact]
    public void HeldScreenSendsCarsToFreeSpacesWhereTheyPark()
    {
        Play();
        Press(true);
        Assert.True(Level.barricadeAnimator.GetBool("IsOpen"));
        Assert.Equal(Color.green, Level.spotlight.color);
        Assert.True(Level.tracks[0].isHeadedTo);
        Press(false);
        Assert.False(Level.barricadeAnimator.GetBool("IsOpen"));
        Assert.Equal(Color.red, Level.spotlight.color);

        // The first car has parked on track 0 1.8 s after release. With three tracks each car is a
        // third of the progress, so the bar is 0.333 to three decimals and two cars stay queued.
        Run(1.8f);
        RailTrack space = Level.tracks[0];
        Assert.True(space.isTaken);
        Assert.Same(Game.parkingTaken, space.GetComponent<Renderer>().material);
        Assert.NotNull(space.GetComponentInChildren<TracksMovement>());
        Assert.Equal("1/3", ExampleScene.signText.text);
        Assert.Equal(1f / 3, ExampleScene.levelProgress.fillAmount, 3);
        Assert.Equal(2, Level.carQueue.Count);

        // A car leaves every 0.3 s while a track is free; with none left the arrow hides.
        Press(true);
        Run(0.4f);
        Press(false);
        // The 0.4 s hold plus the frame steps of each Press are enough for cars bound for both
        // remaining tracks.
        Assert.True(Level.tracks[1].isHeadedTo && Level.tracks[2].isHeadedTo);
        Assert.False(EffectsManager.Instance.arrowImage.activeSelf);
    }

    [Fact]
    public void CarsParkedInOneHoldEarnDoublingCoinsOnArrival()
    {
        Play();
        EngineHost.SetPointer(true);
        // SetPointer runs no frames, so the screen stays held and cars keep leaving; by 1.7 s the
        // first arrival has shown its +4 popup.
        Run(1.7f);
        Assert.Contains("+ 4", Popups());
        Run(1.2f);
        // Coins double for each car parked in one hold: the first pays 4 (1000 to 1004) and the
        // second 8 (to 1012), and the total is already saved as Money.
        Assert.Equal(1004, Cars.points);
        Run(0.6f);
        Assert.Equal(1012, Cars.points);
        Assert.Equal(1012, PlayerPrefs.GetInt("Money"));
    }

    [Fact]
    public void ComboCoinsStopAt128()
    {
        Play();
        Press(true);
        // With the private combo counter forced to 7, the three cars parked within 3.5 s each pay
        // the 128 ceiling: 1000 + 384 = 1384.
        SetField(Game, "currentParkingPoints", 7);
        Run(3.5f);
        Assert.Equal(1000 + 3 * 128, Cars.points);
    }

    [Fact]
    public void ParkingTheLevelsCarsClearsItAndSummonsTheNext()
    {
        Play();
        EngineHost.SetPointer(true);
        Run(2.2f);
        EngineHost.SetPointer(false);
        // Holding for 2.2 s parks all three cars, so the sign reads Nice! and every train is
        // hidden; a second later a ragdoll copy of the platform exists.
        Assert.Equal("Nice!", ExampleScene.signText.text);
        Assert.All(Level.trains, train => Assert.False(train.gameObject.activeSelf));
        Run(1);
        Assert.NotNull(Find<Transform>("Platform Ragdoll(Clone)"));

        Run(1.2f);
        // 2.2 s after clearing, Level is the new platform at z = 60 with 40 cars, and the saved
        // Level is 1, zero-based for the Level 2 shown. After another 3.1 s the camera has landed,
        // the skybox's _Color2 is topColors[0] and the Platform A clone is gone.
        Assert.Equal("Level 2", ExampleScene.levelText.text);
        Assert.Equal(new Vector3(0, 0, 60), Level.transform.position);
        Assert.Equal("40", ExampleScene.carsText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("Level"));
        Run(3.1f);
        Assert.Equal(Level.cameraPos.position, Camera.main.transform.position);
        Assert.Equal(Game.topColors[0], RenderSettings.skybox.GetColor("_Color2"));
        Assert.Null(Find<GameLevel>("Platform A(Clone)"));
    }

    [Fact]
    public void LevelSixtyIsFollowedByLevelOne()
    {
        Play();
        Game.activeLevel = 60;
        // activeLevel is set to 60 directly and U clears the level; 2.1 s later the game shows
        // Level 1 and has saved Level 0.
        Do("key", "U");
        Run(2.1f);
        Assert.Equal("Level 1", ExampleScene.levelText.text);
        Assert.Equal(0, PlayerPrefs.GetInt("Level"));
    }

    [Fact]
    public void CrashingIntoATrainCostsACarAndTheLastLosesTheGame()
    {
        CrashTheOnlyCar();
        var ragdoll = Find<Transform>("Car Ragdoll(Clone)");
        // Every renderer in the car ragdoll takes the destroyColor of car 0, the selected car.
        Assert.All(ragdoll.GetComponentsInChildren<Renderer>(), bit => Assert.Equal(Cars.avaialableCars[0].destroyColor, bit.material.color));
        // The crash frees every track. With the only car spent, the count is 0 and the settings
        // button hides, while the lose panel stays off at first and is fully shown, alpha 1, after
        // 1.5 s.
        Assert.All(Level.tracks, track => Assert.False(track.isHeadedTo || track.isTaken));
        Assert.Equal("0", ExampleScene.carsText.text);
        Assert.False(Game.settingsButton.gameObject.activeSelf);
        Assert.False(Game.losePanel.activeSelf);
        Run(1.5f);
        Assert.True(Game.losePanel.activeSelf);
        Assert.Equal(1f, Game.losePanel.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void RestartPlaysTheSameLevelAgain()
    {
        CrashTheOnlyCar();
        Run(1);
        // Restart comes after the lose panel is up. The 40 cars that follow come from
        // CrashTheOnlyCar putting maxCards back after its crash.
        Do("restart");
        Run(0.5f);
        Assert.False(Game.losePanel.activeSelf);
        Assert.True(Game.settingsButton.gameObject.activeSelf);
        Assert.Equal("Level 1", ExampleScene.levelText.text);
        Assert.Equal("40", ExampleScene.carsText.text);
        Assert.Equal(2, Level.carQueue.Count);
        // The trains are back at the start of their loops.
        Assert.Equal(-20 + 6 * 0.5f, Level.trains[0].transform.position.x, 0);
        // The next level change passes the first crash's ragdoll, destroyed by the restart.
        Do("key", "U");
        Run(2.1f);
        Assert.Equal("Level 2", ExampleScene.levelText.text);
    }

    [Fact]
    public void ContinueNeedsAnAdAndWaitsForItToEnd()
    {
        CrashTheOnlyCar();
        Run(1);
        // Without a watched ad, continue only shows the Ad unavailable popup.
        Do("continue");
        Assert.Contains("Ad unavailable", Popups());
        Run(1.1f);
        EngineHost.internetReachable = false;
        // With the internet marked unreachable, asking for an ad and then continuing still leaves
        // the lose panel up.
        Do("ad");
        Do("continue");
        Assert.True(Game.losePanel.activeSelf);
        Run(1.1f);

        EngineHost.internetReachable = true;
        // Once the internet is reachable, continue resumes the same level with 40 cars while
        // TapJoyAdVideo reports the ad as playing.
        Do("continue");
        Run(0.5f);
        Assert.False(Game.losePanel.activeSelf);
        Assert.Equal("40", ExampleScene.carsText.text);
        Assert.Equal("Level 1", ExampleScene.levelText.text);
        Assert.True(TapJoyAdVideo.Instance.isAdPlaying);
        // While the ad plays, holding the screen does not open the barricade; 3 s later the same
        // hold does.
        Press(true);
        Assert.False(Level.barricadeAnimator.GetBool("IsOpen"));
        Press(false);
        Run(3);
        Press(true);
        Assert.True(Level.barricadeAnimator.GetBool("IsOpen"));
    }

    [Fact]
    public void ShopBuysWhatCoinsCoverAndSelectsOwnedCars()
    {
        Start();
        Do("shop");
        Assert.True(Game.shopPanel.activeSelf);
        Image Background(int i) => Game.carButtons[i].transform.Find("Car Background").GetComponent<Image>();
        Assert.Equal(Game.activeCarBgColor, Background(0).color);
        Assert.Equal(Game.unavailableCarBgcolor, Background(1).color);

        // Car 1 costs 500, taking the starting 1000 down to the saved 500. Buying it saves Car1 =
        // 1, selects it, shows the Sedan preview and refills the queue with Sedans.
        Do("car", 1);
        Assert.Equal(500, PlayerPrefs.GetInt("Money"));
        Assert.Equal(1, PlayerPrefs.GetInt("Car1"));
        Assert.Equal(1, Cars.carIndex);
        Assert.Equal("Sedan", Cars.previewCar.sprite.name);
        Assert.All(Level.carQueue, car => Assert.Equal("Sedan(Clone)", car.name));

        // Car 5 needs 3000 coins, so only the popup appears and neither the coins nor the
        // selection change.
        Do("car", 5);
        Assert.Contains("You need 3000 coins.", Popups());
        Assert.Equal(500, Cars.points);
        Assert.Equal(1, Cars.carIndex);

        // Car 0 is owned from the start, so selecting it costs nothing, and the car 1 button turns
        // to the inactive colour of an owned car that is not selected.
        Do("car", 0);
        Assert.Equal(0, Cars.carIndex);
        Assert.Equal(Game.inactiveCarBgColor, Background(1).color);
        Do("back");
        Run(0.7f);
        Assert.False(Game.shopPanel.activeSelf);
    }

    [Fact]
    public void NewCarBadgesShowWhileAnUnboughtCarIsAffordable()
    {
        Start();
        // The badges switch on at 500 coins, the price of car 1, and each change shows after one
        // frame; buying car 1 hides the first badge.
        Cars.points = 499;
        Run(Program.FrameStep);
        Assert.False(Cars.newCarOne.gameObject.activeSelf);
        Cars.points = 500;
        Run(Program.FrameStep);
        Assert.True(Cars.newCarOne.gameObject.activeSelf && Cars.newCarTwo.gameObject.activeSelf);
        Cars.SetCarBought(1, true);
        Run(Program.FrameStep);
        Assert.False(Cars.newCarOne.gameObject.activeSelf);
    }

    [Fact]
    public void MusicButtonSwitchesTheSoundAndSavesIt()
    {
        Start();
        // Each press flips the button sprite, sets AudioListener.volume to 0 or 1 and saves the
        // matching Audio flag.
        Do("music");
        Assert.Same(Game.musicOffSprite, Game.musicButton.sprite);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("Audio"));
        Do("music");
        Assert.Same(Game.musicOnSprite, Game.musicButton.sprite);
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("Audio"));
    }

    [Fact]
    public void SettingsButtonBringsTheMenuBackUnlessTheGameIsLost()
    {
        Start();
        Do("play");
        Run(2.5f);
        // The menu button during play shows the menu panel at once, fades it in fully within 0.7 s
        // and hides the overlay.
        Do("menu");
        Assert.True(Game.mainMenuPanel.activeSelf);
        Run(0.7f);
        Assert.Equal(1f, Game.mainMenuPanel.GetComponent<CanvasGroup>().alpha);
        Assert.False(Game.mainOverlayPanel.activeSelf);

        Do("play");
        Run(1);
        // With the lose panel forced on, the same button leaves the menu closed.
        Game.losePanel.SetActive(true);
        Do("menu");
        Assert.False(Game.mainMenuPanel.activeSelf);
    }

    [Fact]
    public void TimerCountsPlayTimeAndStopsInTheMenu()
    {
        Start();
        Do("play");
        // The 2.1 s flight after play is not counted: 5 s later the timer reads 00:05, and 3 s in
        // the menu leave it there.
        Run(2.1f);
        Run(5);
        Assert.Equal("00:05", ExampleScene.timerText.text);
        Do("menu");
        Run(3);
        Assert.Equal("00:05", ExampleScene.timerText.text);
    }

    [Fact]
    public void HiddenTapsAndKeysResetProgressAddCoinsAndClearTheLevel()
    {
        Start();
        // The shop image needs eleven taps: ten leave the coins alone and the eleventh adds
        // 10,000.
        for (int i = 0; i < 10; i++) Do("shopimage");
        Assert.Equal(1000, Cars.points);
        Do("shopimage");
        Assert.Equal(11000, Cars.points);

        Do("shop");
        // Car 3 is bought with the new coins and Level is seeded to 4, so the reset has values to
        // undo; eleven logo taps then zero the saved Level and Car3, select car 0 and put the
        // coins back to 1000.
        Do("car", 3);
        PlayerPrefs.SetInt("Level", 4);
        for (int i = 0; i < 11; i++) Do("logo");
        Assert.Equal(0, PlayerPrefs.GetInt("Level"));
        Assert.Equal(0, PlayerPrefs.GetInt("Car3"));
        Assert.Equal(0, Cars.carIndex);
        Assert.Equal(1000, Cars.points);

        // Y puts the coins back to 1000 from any amount, here 5, and U clears the level at once,
        // as the Nice! sign shows.
        Cars.points = 5;
        Do("key", "Y");
        Assert.Equal(1000, Cars.points);
        Do("key", "U");
        Assert.Equal("Nice!", ExampleScene.signText.text);
    }

    [Fact]
    public void BoltMeterFillsAndSwapsToTheBoltCarForAWhile()
    {
        Start();
        var bolts = BoltManager.Instance;
        // Setting the property is enough: within 0.1 s one bolt shows the indicator, colours slot
        // 1 yellow and plays the bolt sound.
        bolts.numOfBolts = 1;
        Run(0.1f);
        Assert.True(Find<Transform>("Bolt Indicator").gameObject.activeSelf);
        Assert.Equal(Color.yellow, Find<Image>("Slot 1").color);
        Assert.True(bolts.GetComponent<AudioSource>().isPlaying);

        // A third bolt swaps in car 8, the Bolt Racer, refills the queue with it and empties the
        // meter while the timer shows. The bar is near half (to one decimal) 3.25 s on, and 3.75 s
        // after that car 0 is back.
        bolts.numOfBolts = 3;
        Run(0.6f);
        Assert.Equal(8, Cars.carIndex);
        Assert.All(Level.carQueue, car => Assert.Equal("Bolt Racer(Clone)", car.name));
        Assert.Equal(0, bolts.numOfBolts);
        Assert.True(Find<Transform>("Bolt Timer").gameObject.activeSelf);
        Run(3.25f);
        Assert.Equal(0.5f, Find<Image>("Bolt Timer Bar").fillAmount, 1);
        Run(3.75f);
        Assert.Equal(0, Cars.carIndex);
        Assert.False(Find<Transform>("Bolt Timer").gameObject.activeSelf);

        // Three more bolts during a run start it again, and the player's car still comes back.
        bolts.numOfBolts = 3;
        Run(1);
        bolts.numOfBolts = 3;
        Run(8);
        Assert.Equal(0, Cars.carIndex);
    }

    [Fact]
    public void BoltCountStaysBetweenZeroAndThree()
    {
        Start();
        var bolts = BoltManager.Instance;
        // The setter clamps to 0 through 3, so -2 reads 0 and 9 reads 3, and it saves the clamped
        // value as Bolt.
        bolts.numOfBolts = -2;
        Assert.Equal(0, bolts.numOfBolts);
        bolts.numOfBolts = 9;
        Assert.Equal(3, bolts.numOfBolts);
        Assert.Equal(3, PlayerPrefs.GetInt("Bolt"));
    }

    [Fact]
    public void BoltCarBreaksTheTrainItMeets()
    {
        Start();
        // With car 8 selected directly, the crash costs no car (still 40), hides train 1 and
        // leaves a cart ragdoll under ragdollParent.
        Cars.carIndex = 8;
        CrashOneCar();
        Assert.Equal("40", ExampleScene.carsText.text);
        Assert.False(Level.trains[1].gameObject.activeSelf);
        Assert.Equal(Game.ragdollParent, Find<Transform>("Cart Ragdoll(Clone)").parent);
    }

    [Fact]
    public void MovablePlatformJumpsUntilACrashAndStartsAgain()
    {
        PlayerPrefs.SetInt("Level", 1);
        ExampleScene.Build();
        Start();
        // Saved Level 1 is the movable level. Its platform rests at y = -5.47, stands about 1.5
        // higher after 1 s and is back down after 2 s.
        Transform ground = Level.platform.transform;
        Run(1);
        Assert.Equal(-5.47f + 1.5f, ground.position.y, 1);
        Run(1);
        Assert.Equal(-5.47f, ground.position.y, 1);

        Run(0.5f);
        // Restart drops the platform straight to rest (to three decimals), and it starts rising
        // again, above -5.2 within half a second.
        Do("restart");
        Assert.Equal(-5.47f, ground.position.y, 3);
        Run(0.5f);
        Assert.True(ground.position.y > -5.2f);

        // After a one-car restart, the crash freezes the platform; an ad and continue set it
        // moving again.
        Game.maxCards = 1;
        Do("restart");
        CrashOneCar();
        float stopped = ground.position.y;
        Run(0.5f);
        Assert.Equal(stopped, ground.position.y);
        Do("ad");
        Do("continue");
        Run(0.5f);
        Assert.NotEqual(stopped, ground.position.y);
    }
}
