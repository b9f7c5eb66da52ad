// Plays the Unity player's part: builds the game's scene in code, runs the player loop, shows the
// visible texts in the console and clicks the button whose label is typed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the quiz's scene in code, wiring each panel's buttons to MathGameManager methods, and
/// then serves as both the console front end and the tests' driver. Visible walks the canvas
/// depth-first in child order, yielding active buttons and texts. Screen joins what it yields into
/// one line, and Click finds a visible button by its label and invokes its listeners. Main reads
/// console lines on a background thread into a concurrent queue. The main thread repeatedly sleeps,
/// runs one player-loop frame with the measured elapsed time, clicks the queued labels and prints
/// the screen if it changed. BuildScene must run first, since Screen and Click read the canvas it
/// stores.
/// </summary>
public static class Program
{
    /// <summary>
    /// Root walked by Visible; calling BuildScene again replaces it, so panels from an earlier
    /// scene drop out of Screen and Click.
    /// </summary>
    static Transform canvas;

    public static MathGameManager BuildScene()
    {
        canvas = new GameObject("Canvas").transform;
        MathGameManager game = new GameObject("MathGameManager").AddComponent<MathGameManager>();
        JuiceEffects juice = new GameObject("JuiceEffects").AddComponent<JuiceEffects>();
        juice.mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
        juice.mainCamera.transform.position = new Vector3(0, 0, -10);
        // The background Image sits on the canvas object itself, and Visible only looks at the
        // canvas's children, so it is never listed.
        juice.backgroundPanel = canvas.gameObject.AddComponent<Image>();
        juice.backgroundPanel.color = new Color(0.1f, 0.1f, 0.2f);
        juice.confettiParticles = new GameObject("Confetti").AddComponent<ParticleSystem>();

        game.startupPanel = AddPanel("Startup");
        AddText(game.startupPanel.transform, "Math Quiz");
        AddButton(game.startupPanel.transform, "Start", game.StartGame);
        AddButton(game.startupPanel.transform, "Help", game.ShowHelpPanel);

        game.helpPanel = AddPanel("Help");
        AddText(game.helpPanel.transform, "Pick the right answer in time: 10 points, 20 at a streak of 3, 50 at 5, 100 at 10; a miss costs 2.");
        AddButton(game.helpPanel.transform, "Back", game.BackToStartup);

        game.gamePanel = AddPanel("Game");
        game.scoreText = AddText(game.gamePanel.transform, "0");
        game.streakText = AddText(game.gamePanel.transform, "Streak: 0");
        game.timerText = AddText(game.gamePanel.transform, "--");
        game.equationText = AddText(game.gamePanel.transform, "");
        // A bare transform with neither text nor button, so Visible passes through it to the
        // answer buttons placed under it.
        game.answerContainer = new GameObject("Answers").transform;
        game.answerContainer.SetParent(game.gamePanel.transform);

        game.gameOverPanel = AddPanel("GameOver");
        AddText(game.gameOverPanel.transform, "Game over! Final score:");
        game.finalScoreText = AddText(game.gameOverPanel.transform, "");
        AddButton(game.gameOverPanel.transform, "Menu", game.BackToStartup);

        // Template for answer buttons, with an empty label and no listener; having no parent, it
        // never lies under the canvas and is never shown.
        game.answerButtonPrefab = AddButton(null, "", null);
        return game;
    }

    static GameObject AddPanel(string name)
    {
        GameObject panel = new GameObject(name);
        panel.transform.SetParent(canvas);
        return panel;
    }

    /// <summary>
    /// Parent may be null, as for the prefab's chain; the TMP_Text is returned so the manager can
    /// change it later.
    /// </summary>
    static TMP_Text AddText(Transform parent, string text)
    {
        TMP_Text label = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.transform.SetParent(parent);
        return label;
    }

    /// <summary>
    /// The object is named after its label, and the label text is its first child, which Label
    /// relies on.
    /// </summary>
    static GameObject AddButton(Transform parent, string label, Action onClick)
    {
        Button button = new GameObject(label).AddComponent<Button>();
        button.transform.SetParent(parent);
        AddText(button.transform, label);
        button.onClick.AddListener(onClick);
        return button.gameObject;
    }

    // The buttons and texts of the active objects under the canvas, in order.
    static IEnumerable<Component> Visible(Transform parent)
    {
        foreach (Transform child in parent)
        {
            // Skipping an inactive child also skips its whole subtree, so hidden panels contribute
            // nothing.
            if (!child.gameObject.activeInHierarchy) continue;
            Button button = child.GetComponent<Button>();
            TMP_Text text = child.GetComponent<TMP_Text>();
            // A button stops the descent, so its label text is not yielded again; Screen renders
            // the button as [label].
            if (button)
            {
                yield return button;
                continue;
            }
            if (text) yield return text;
            // Objects with neither component, such as panels, are searched through; so are texts.
            foreach (Component shown in Visible(child)) yield return shown;
        }
    }

    /// <summary>
    /// Reads child 0's text, e.g. "Start" for the Start button.
    /// </summary>
    static string Label(Button button) => button.transform.GetChild(0).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Example: with only the startup panel active this gives "Math Quiz | [Start] | [Help]";
    /// leftOut drops one text by reference.
    /// </summary>
    public static string Screen(TMP_Text leftOut = null)
    {
        return string.Join(" | ", Visible(canvas).Where(shown => shown != leftOut)
            .Select(shown => shown is Button button ? "[" + Label(button) + "]" : ((TMP_Text)shown).text));
    }

    /// <summary>
    /// Only visible buttons match, so a label on a hidden panel returns false and does nothing;
    /// case is ignored ("help" clicks Help), and the first match in Visible's order wins.
    /// </summary>
    public static bool Click(string label)
    {
        Button button = Visible(canvas).OfType<Button>()
            .FirstOrDefault(shown => Label(shown).Equals(label, StringComparison.OrdinalIgnoreCase));
        button?.onClick.Invoke();
        return button != null;
    }

    public static void Main()
    {
        MathGameManager game = BuildScene();
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so it runs apart from the frame loop; being a background
        // thread, it does not keep the process alive once Main returns.
        new Thread(() =>
        {
            string line;
            // The final null at end of input is queued too, and it tells the loop to stop.
            do lines.Enqueue(line = Console.ReadLine()); while (line != null);
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        string shown = null;
        for (bool open = true; open; )
        {
            // With integer division, a target of 60 sleeps 16 ms.
            Thread.Sleep(1000 / Application.targetFrameRate);
            // The measured time, not the target, becomes deltaTime, so a slow frame still advances
            // the game's timers by the real time.
            PlayerLoop.RunFrame((float)clock.Elapsed.TotalSeconds);
            // Restarting after the frame means the next deltaTime also covers input handling,
            // printing and the sleep.
            clock.Restart();
            while (lines.TryDequeue(out string line))
            {
                // End of input ends the loop only after this frame's remaining lines and screen
                // check.
                if (line == null) open = false;
                else if (!Click(line.Trim())) Console.WriteLine($"No button '{line.Trim()}' on screen");
            }
            // The timer's text changes every frame, so it alone doesn't print the screen again.
            string now = Screen(game.timerText);
            if (now != shown) Console.WriteLine(Screen());
            // Storing the screen without the timer means the next frame's comparison ignores timer
            // changes.
            shown = now;
        }
    }
}
