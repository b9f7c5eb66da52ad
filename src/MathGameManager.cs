/*
 * Runs a timed arithmetic quiz. Public methods toggle the startup, help, game and game over
 * panels, and StartGame resets the counters. GenerateProblem then builds each question, starts its
 * countdown and spawns one button per answer. A click or the countdown reaching zero scores the
 * round and calls GenerateProblem again, which ends the game once maxProblems questions have been
 * posed. Number range and time limit derive from CurrentLevel, and JuiceEffects feedback plays
 * only when its Instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class MathGameManager : MonoBehaviour
{
    [Header("UI References")]
    public TMP_Text equationText;
    public TMP_Text scoreText;
    public TMP_Text streakText;
    public TMP_Text timerText;
    public Transform answerContainer;
    public GameObject answerButtonPrefab;
    
    [Header("Panels")]
    public GameObject gamePanel;
    public GameObject startupPanel;
    public GameObject gameOverPanel;
    public GameObject helpPanel;
    public TMP_Text finalScoreText;

    [Header("Settings")]
    public int maxProblems = 10;
    public int problemsPerLevel = 5;
    public int maxTimerSeconds = 5;
    
    [Header("Game State")]
    public int currentScore = 0;
    public int currentStreak = 0;
    public int currentProblemCount = 0; // Total problems answered
    
    private float currentTimer;
    private bool isTimerRunning = false;
    private int currentSolution;
    private List<int> answerOptions = new List<int>();

    /// <summary>
    /// Integer division: with problemsPerLevel 5, counts 0–4 give level 1 and 5–9 give level 2.
    /// GenerateProblem increments the count first, so the fifth problem already uses level 2.
    /// </summary>
    public int CurrentLevel => (currentProblemCount / problemsPerLevel) + 1;

    void Awake()
    {
        // The search includes this object, so a result above one means another manager already
        // exists. The newcomer destroys itself and the survivor persists across scene loads.
        if (FindObjectsByType<MathGameManager>(FindObjectsSortMode.None).Length > 1)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        Application.targetFrameRate = 60;
    }

    void Start()
    {
        ShowStartupPanel();
    }

    void Update()
    {
        if (isTimerRunning)
        {
            currentTimer -= Time.deltaTime;
            timerText.text = Mathf.Max(0, currentTimer).ToString("F1") + "s";
            // TimeUp clears the flag and GenerateProblem either restarts the countdown or ends the
            // game, so this fires once per problem.
            if (currentTimer <= 0)
            {
                TimeUp();
            }
        }
        else
        {
            timerText.text = "--";
        }
    }

    public void ShowStartupPanel()
    {
        startupPanel.SetActive(true);
        helpPanel.SetActive(false);
        gamePanel.SetActive(false);
        gameOverPanel.SetActive(false);
        isTimerRunning = false;
    }

    public void ShowHelpPanel()
    {
        helpPanel.SetActive(true);
        startupPanel.SetActive(false);
    }
    
    public void BackToStartup()
    {
        ShowStartupPanel();
    }

    public void StartGame()
    {
        currentScore = 0;
        currentStreak = 0;
        currentProblemCount = 0;
        
        UpdateScoreUI();
        UpdateStreakUI();
        
        startupPanel.SetActive(false);
        helpPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        gamePanel.SetActive(true);
        
        GenerateProblem();
    }

    void GenerateProblem()
    {
        // Checked before incrementing, so exactly maxProblems questions are shown before the game
        // over panel.
        if (currentProblemCount >= maxProblems)
        {
            GameOver();
            return;
        }

        currentProblemCount++;

        // Calculate Timer based on Level
        float improvementPerLevel = 0.2f;
        // Each level removes 0.2 s from the limit: with maxTimerSeconds 5, level 3 gives 5 − 0.4 =
        // 4.6 s, and the 2 s floor applies from level 16 on.
        float calculatedTimer = maxTimerSeconds - ((CurrentLevel - 1) * improvementPerLevel);
        calculatedTimer = Mathf.Max(2.0f, calculatedTimer);

        int n1, n2;
        string operation;
        bool valid;

        // Operands and operator are redrawn together until a combination is accepted.
        do
        {
            valid = true;

            int range = CurrentLevel * 10;
            // The int upper bound is exclusive, so level 1 draws 1–9 and level 2 draws 1–19.
            n1 = Random.Range(1, range);
            n2 = Random.Range(1, range);

            // Before rejections this gives about 40% addition, 40% subtraction, 10% multiplication
            // and 10% division.
            int operationRoll = Random.Range(0, 100);
            if (operationRoll < 40) operation = "+";
            else if (operationRoll < 80) operation = "-";
            else if (operationRoll < 90) operation = "*";
            else operation = "/";

            switch (operation)
            {
                case "+":
                    currentSolution = n1 + n2;
                    break;
                case "-":
                    // Operands are swapped so subtraction never yields a negative answer, and
                    // equal operands give 0.
                    if (n1 < n2)
                    {
                        int temp = n1;
                        n1 = n2;
                        n2 = temp;
                    }
                    currentSolution = n1 - n2;
                    break;
                case "*":
                    if (n1 == 0 || n2 == 0 || n1 > 100 || n2 > 100)
                    {
                        valid = false;
                        break;
                    }
                    currentSolution = n1 * n2;
                    break;
                case "/":
                    // Division is accepted only after the tenth problem and only when n1 is an
                    // exact multiple of n2, so the answer stays whole.
                    if (n2 == 0 || currentProblemCount <= 10 || n1 % n2 != 0)
                    {
                        valid = false;
                        break;
                    }
                    currentSolution = n1 / n2;
                    break;
            }
        } while (!valid);

        currentTimer = calculatedTimer;
        isTimerRunning = true;

        equationText.text = $"What is the result of {n1} {operation} {n2} = ?";

        Debug.Log($"Setting up problem {currentProblemCount}/{maxProblems}. {n1} {operation} {n2} = {currentSolution}. Level {CurrentLevel}, Timer: {currentTimer}s");
        Debug.Log("GeneratingProblem...");
        GenerateAnswerOptions(currentSolution);
    }

    void GenerateAnswerOptions(int correctAnswer)
    {
        answerOptions = new List<int> { correctAnswer };
        // Wrong options count up from 0. When the counter reaches a value already listed, it jumps
        // to a random unlisted value from 0 to 98.
        int wrongOption = 0;
        int insertIndex = 0;
        while (answerOptions.Count < 3)
        {
            // Inserting at index 0 or 1 lets the correct answer end in any of the three slots,
            // e.g. [c] → [c, w] → [w, c, w] puts it in the middle.
            insertIndex = Random.Range(0, 2);

            // For a correct answer of 7 the wrong options are 0 and 1. For a correct answer of 1,
            // the first wrong option is 0, then the counter reaches 1 and jumps to a random
            // unlisted value.
            while (answerOptions.Contains(wrongOption))
                wrongOption = Random.Range(0, 99);

            answerOptions.Insert(insertIndex, wrongOption);
            ++wrongOption;
        }

        Debug.Log("Generated answers: " + string.Join(", ", answerOptions));
        Debug.Log("Answers Generated");
        DisplayAnswerOptions();
        Debug.Log("Answers Displayed");
    }

    void DisplayAnswerOptions()
    {
        Debug.Log("Displaying Answer Options");
        // Destroy takes effect at the end of the frame, so the old buttons are still present while
        // the new ones are instantiated beside them.
        foreach (Transform child in answerContainer)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (int option in answerOptions)
        {
            GameObject newButtonObj = Instantiate(answerButtonPrefab, answerContainer);

            // The prefab's first child must carry the TextMeshProUGUI label.
            TextMeshProUGUI buttonText = newButtonObj.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            buttonText.text = option.ToString();

            // The listener closes over this copy, so each button reports its own number.
            int capturedOption = option;
            newButtonObj.GetComponent<Button>().onClick.AddListener(() => OnAnswerSelected(capturedOption));
        }
        Debug.Log("Answers Displayed Loop");
    }

    void OnAnswerSelected(int selectedAnswer)
    {
        // Stopping the timer first keeps Update from calling TimeUp for this same problem.
        isTimerRunning = false;

        bool correct = (selectedAnswer == currentSolution);

        Debug.Log($"Selected: {selectedAnswer}, Correct: {currentSolution}, Result: {(correct ? "Correct!" : "Wrong")}");

        // Juice: Screen Flash
        if(JuiceEffects.Instance) JuiceEffects.Instance.FlashScreen(correct);

        if (correct)
        {
            currentStreak++;
            // Juice: Particles & Camera Shake
            if(JuiceEffects.Instance) 
            {
                JuiceEffects.Instance.PlayParticles();
                JuiceEffects.Instance.ShakeCamera();
                JuiceEffects.Instance.PopObject(equationText.transform);
            }
            
            // Bonus Points Logic!
            int points = 10;
            // The bonus replaces the base 10 only at exactly these streaks: 3, 5 and 10 give 20,
            // 50 and 100, while a streak of 4 or 6 gives 10.
            if (currentStreak == 3) points = 20; // Hat Trick
            else if (currentStreak == 5) points = 50; // Unstoppable
            else if (currentStreak == 10) points = 100; // Legendary
            
            currentScore += points;
        }
        else
        {
            currentStreak = 0;
            // A wrong answer costs 2 points, but the score never drops below 0.
            currentScore = Mathf.Max(0, currentScore - 2); 
        }

        UpdateScoreUI();
        UpdateStreakUI();
        GenerateProblem();
    }

    void TimeUp()
    {
        isTimerRunning = false;
        Debug.Log($"Time's Up! The answer was {currentSolution}");
        
        currentStreak = 0;
        currentScore = Mathf.Max(0, currentScore - 2);
        UpdateScoreUI();
        UpdateStreakUI();
        
        // Regenerate new problem and restart timer automatically
        GenerateProblem(); 
    }
    
    void GameOver()
    {
        gamePanel.SetActive(false);
        gameOverPanel.SetActive(true);
        finalScoreText.text = currentScore.ToString();
        isTimerRunning = false;
    }

    void UpdateScoreUI()
    {
        scoreText.text = currentScore.ToString();
        if(JuiceEffects.Instance) JuiceEffects.Instance.PopObject(scoreText.transform);
    }

    void UpdateStreakUI()
    {
        streakText.text = "Streak: " + currentStreak.ToString();
        
        // Streaks of 3 or more turn the text orange and pop it, and anything lower resets it to
        // white.
        if (currentStreak > 2) {
            streakText.color = new Color(1f, 0.5f, 0f); // Orange/Fire
            if(JuiceEffects.Instance) JuiceEffects.Instance.PopObject(streakText.transform);
        } 
        else {
            streakText.color = Color.white;
        }
    }
}
