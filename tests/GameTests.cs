/*
 * xUnit tests that drive the quiz through the same BuildScene, Screen and Click that a player
 * uses, with time advanced by PlayerLoop.RunFrame. Each test gets a fresh instance, whose
 * constructor unloads the previous test's scene, builds a new one and runs one frame. Helpers read
 * the options off the answer container and work out the right answer from the equation text, so
 * tests click by label instead of calling the manager.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// One class, so the tests, which share the stand-in's objects, run one at a time.
public class GameTests
{
    readonly MathGameManager game;

    public GameTests()
    {
        // Without this, objects from the previous test would stay in GameObject.all and keep
        // receiving Update and coroutine steps.
        PlayerLoop.Unload();
        game = Program.BuildScene();
        // One short frame runs every Start method before a test clicks anything.
        PlayerLoop.RunFrame(0.01f);
    }

    /// <summary>
    /// Each answer button's label, from its first child, in the order the buttons sit under the
    /// container.
    /// </summary>
    string[] Options() => game.answerContainer.Cast<Transform>().Select(b => b.GetChild(0).GetComponent<TMP_Text>().text).ToArray();

    // Worked out from the equation on screen, as a player would.
    string Answer()
    {
        // Words 5 to 7 of "What is the result of 3 + 4 = ?" are 3, + and 4, giving "7".
        string[] words = game.equationText.text.Split(' ');
        int a = int.Parse(words[5]), b = int.Parse(words[7]);
        return (words[6] == "+" ? a + b : words[6] == "-" ? a - b : a * b).ToString();
    }

    void AnswerRight() => Assert.True(Program.Click(Answer()));

    /// <summary>
    /// Takes the first option that differs from the right answer; if every option were right, First
    /// would throw.
    /// </summary>
    void AnswerWrong() => Assert.True(Program.Click(Options().First(option => option != Answer())));

    [Fact]
    public void StartupHelpAndBack()
    {
        Assert.Equal("Math Quiz | [Start] | [Help]", Program.Screen());
        Assert.Equal(60, Application.targetFrameRate);
        Assert.True(Program.Click("help"));
        Assert.StartsWith("Pick the right answer", Program.Screen());
        Assert.EndsWith("[Back]", Program.Screen());
        Assert.True(Program.Click("Back"));
        // Menu sits on the hidden game-over panel, so nothing is found.
        Assert.False(Program.Click("Menu"));
        Assert.Equal("Math Quiz | [Start] | [Help]", Program.Screen());
    }

    [Fact]
    public void StartShowsAProblemWithThreeAnswersAndATimer()
    {
        Program.Click("Start");
        PlayerLoop.RunFrame(0.01f);
        Assert.True(game.gamePanel.activeInHierarchy && !game.startupPanel.activeInHierarchy);
        Assert.Equal("0", game.scoreText.text);
        Assert.Equal("Streak: 0", game.streakText.text);
        Assert.Equal("5.0s", game.timerText.text);
        Assert.Matches(@"^What is the result of [1-9] [-+*] [1-9] = \?$", game.equationText.text);
        Assert.Equal(3, Options().Length);
        Assert.Contains(Answer(), Options());
    }

    [Fact]
    public void AnswersScoreWithStreakBonuses()
    {
        Program.Click("Start");
        AnswerWrong();
        Assert.Equal("0", game.scoreText.text);
        // The increments are 10, 10, 20, 10 and 50, so the bonus replaces the usual 10 only on the
        // answers that reach a streak of exactly 3 and 5.
        foreach (string score in new[] { "10", "20", "40", "50", "100" })
        {
            AnswerRight();
            Assert.Equal(score, game.scoreText.text);
        }
        Assert.Equal("Streak: 5", game.streakText.text);
        Assert.Equal(new Color(1f, 0.5f, 0f), game.streakText.color);
        AnswerWrong();
        // 100 − 2 = 98, and the miss resets the streak and its color.
        Assert.Equal("98", game.scoreText.text);
        Assert.Equal("Streak: 0", game.streakText.text);
        Assert.Equal(Color.white, game.streakText.color);
    }

    [Fact]
    public void TimeUpCostsTwoAndCountsTheProblemOnce()
    {
        Program.Click("Start");
        AnswerRight();
        // One 5.1 s frame passes the 5 s limit: 10 − 2 = 8. Problem 1 was answered and problem 2
        // timed out, so the count is 3, not 4.
        PlayerLoop.RunFrame(5.1f);
        Assert.Equal("8", game.scoreText.text);
        Assert.Equal("Streak: 0", game.streakText.text);
        Assert.Equal(3, game.currentProblemCount);
    }

    [Fact]
    public void GameOverAfterTenProblemsShowsTheFinalScore()
    {
        Program.Click("Start");
        for (int i = 0; i < 5; i++) AnswerRight();
        PlayerLoop.RunFrame(0.01f);
        // After five right answers, one 0.01 s frame still shows 4.8s, below the 5.0s shown at the
        // start of the game.
        Assert.Equal("4.8s", game.timerText.text);
        for (int i = 0; i < 5; i++) AnswerRight();
        // 100 from the first five, then 10 for each of streaks 6 to 9 and 100 at 10: 100 + 40 +
        // 100 = 240.
        Assert.Equal("Game over! Final score: | 240 | [Menu]", Program.Screen());
        Assert.True(Program.Click("Menu"));
        Assert.Equal("Math Quiz | [Start] | [Help]", Program.Screen());
    }

    [Fact]
    public void JuiceFlashesShakesAndPops()
    {
        JuiceEffects juice = JuiceEffects.Instance;
        Color background = juice.backgroundPanel.color;
        Vector3 camera = juice.mainCamera.transform.position;
        Program.Click("Start");
        AnswerRight();
        Assert.Equal(new Color(0, 1, 0) { a = 0.3f }, juice.backgroundPanel.color);
        Assert.True(juice.confettiParticles.isPlaying);
        Assert.NotEqual(camera, juice.mainCamera.transform.position);
        PlayerLoop.RunFrame(0.01f);
        // After one frame the score text is mid-pop, scaled above 1.
        Assert.True(game.scoreText.transform.localScale.x > 1);
        // Twenty 0.02 s frames (0.4 s) let the flash, shake and pop finish and restore the
        // original values.
        for (int i = 0; i < 20; i++) PlayerLoop.RunFrame(0.02f);
        Assert.Equal(background, juice.backgroundPanel.color);
        Assert.Equal(camera, juice.mainCamera.transform.position);
        Assert.Equal(Vector3.one, game.scoreText.transform.localScale);
        AnswerWrong();
        Assert.Equal(new Color(1, 0, 0) { a = 0.3f }, juice.backgroundPanel.color);
    }

    [Fact]
    public void OnlyOneManager()
    {
        // False right after AddComponent means the new manager's Awake destroyed it, since Awake
        // is the only script method AddComponent runs.
        MathGameManager second = new GameObject().AddComponent<MathGameManager>();
        Assert.False(second);
        PlayerLoop.RunFrame(0.01f);
        Assert.True(Program.Click("Start"));
        Assert.True(game.gamePanel.activeInHierarchy);
    }
}
