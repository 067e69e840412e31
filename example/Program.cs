// The start: does the engine's part for the example scene. It runs frames at a fixed step, turns
// command words into taps, holds and keys, and prints what a player would see after each.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// All simulated time advances in whole steps of 1/30 s.
    /// </summary>
    public const float FrameStep = 1f / 30;

    public static void Main(string[] args)
    {
        PlayerPrefs.UseFile("playerprefs.txt");
        ExampleScene.Build();
        // One frame runs before the first print, so the start line shows the scene after it has
        // updated once.
        Run(FrameStep);
        Console.WriteLine("[start] " + Show());
        for (int i = 0; i < args.Length; i++)
        {
            string word = args[i];
            // Only these four words take the next argument. When one of them comes last, arg stays
            // null, and hold or wait then throws in float.Parse.
            string arg = new[] { "hold", "wait", "car", "key" }.Contains(word) && i + 1 < args.Length ? args[++i] : null;
            Do(word, arg);
            Console.WriteLine("[" + word + (arg == null ? "" : " " + arg) + "] " + Show());
        }
    }

    public static void Run(float seconds)
    {
        // For 1 second this gives 30 steps, and the 1e-4 margin keeps rounding from adding a 31st.
        // For 0.05 it gives 2 steps, and zero or a negative time gives none.
        for (float t = 0; t < seconds - 1e-4f; t += FrameStep)
            EngineHost.Step(FrameStep);
    }

    public static void Do(string word, string arg = null)
    {
        GameManager game = ExampleScene.game;
        switch (word)
        {
            case "play": game.HideMainMenu(); break;
            case "hold":
                EngineHost.SetPointer(true);
                Run(float.Parse(arg, CultureInfo.InvariantCulture));
                // The release is followed by one more frame, so the printed state already reflects
                // it.
                EngineHost.SetPointer(false);
                Run(FrameStep);
                break;
            case "wait": Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "menu": game.ShowMainMenu(true); break;
            case "shop": game.ChangeCar(); break;
            case "car": game.ClickCarButton(int.Parse(arg)); break;
            case "back": game.ReturnToMenu(); break;
            case "music": game.SwitchMusic(); break;
            case "restart": game.RestartGame(); break;
            case "continue": game.ContinueGame(); break;
            // This marks the ad's content as loaded instead of calling the game.
            case "ad": TapJoyAdVideo.Instance.contentLoaded = true; break;
            case "logo": game.LogoPress(); break;
            case "shopimage": game.ShopLogoPress(); break;
            case "key":
                // Key names are matched without regard to case, and an unknown name throws. The
                // key is held for one frame and released for one.
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                EngineHost.SetKey(key, true);
                Run(FrameStep);
                EngineHost.SetKey(key, false);
                Run(FrameStep);
                break;
            // An unknown word ends the run after the lines already printed.
            default: throw new ArgumentException("unknown command word: " + word);
        }
    }

    /// <summary>Popups and flying coins: the texts of the message and coin prefabs' clones.</summary>
    public static string[] Popups() =>
        Object.FindObjectsOfType<Text>().Where(t => t.transform.parent != null && t.transform.parent.name.EndsWith("(Clone)")).Select(t => t.text).ToArray();

    public static string Show()
    {
        GameManager game = ExampleScene.game;
        CurrentCarManager cars = CurrentCarManager.Instance;
        // Panels are listed in this fixed order when their own active flag is set, even if a
        // parent is inactive.
        var panels = new[] { game.mainMenuPanel, game.shopPanel, game.mainOverlayPanel, ExampleScene.winPanel, ExampleScene.continuePanel, game.losePanel }
            .Where(p => p.activeSelf).Select(p => p.name);
        var popups = Popups();
        // A space reported as taken wins over one a car is heading to.
        var spaces = game.GetCurrentPlatform().tracks.Select(t => t.isTaken ? "taken" : t.isHeadedTo ? "car coming" : "free");
        Text sign = ExampleScene.signText;
        return "panels: " + string.Join(", ", panels)
            + " | " + ExampleScene.levelText.text + " | cars left " + ExampleScene.carsText.text + " | coins " + ExampleScene.coinsText.text
            + " | timer " + ExampleScene.timerText.text
            + (sign.gameObject.activeInHierarchy ? " | sign " + sign.text : "")
            + (popups.Any() ? " | popups: " + string.Join(", ", popups) : "")
            + " | car " + cars.carIndex + " " + cars.GetCurrentCarDefinition().name
            + " | spaces: " + string.Join(", ", spaces)
            + " | music " + (game.musicOn ? "on" : "off");
    }
}
