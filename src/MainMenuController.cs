/*
 * Runs the main menu. Start frees the cursor, wires the four menu buttons and builds the level
 * grid from the level number ProgressManager has saved. The play button and each unlocked level
 * button load a scene by build index, so level N must sit at build index N.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
    [Header("Panels")]
    public GameObject levelsPanel;
    
    [Header("Buttons")]
    public Button[] levelButtons; 
    public Button playButton;      
    public Button levelsButton;    
    public Button exitButton;      
    public Button backButton;      
    
    [Header("Audio")]
    public AudioClip buttonClickSound;

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        
        playButton.onClick.AddListener(PlayLastLevel);
        levelsButton.onClick.AddListener(OpenLevels);
        exitButton.onClick.AddListener(ExitGame);
        backButton.onClick.AddListener(CloseLevels);

        SetupLevelButtons();
    }
    
    private void PlayLastLevel()
    {
        PlayButtonSound();
        int lastUnlocked = ProgressManager.GetUnlockedLevel();
        // The saved level number is used directly as the scene build index, so with no save this
        // loads index 1.
        SceneManager.LoadScene(lastUnlocked);
    }
    
    private void OpenLevels()
    {
        PlayButtonSound();
        levelsPanel.SetActive(true);
    }

    private void CloseLevels()
    {
        PlayButtonSound();
        levelsPanel.SetActive(false);
    }

    private void ExitGame()
    {
        PlayButtonSound();
        Application.Quit();
    }
    
    private void SetupLevelButtons()
    {
        int maxUnlocked = ProgressManager.GetUnlockedLevel();

        for (int i = 0; i < levelButtons.Length; i++)
        {
            // Held in a local inside the loop so each click lambda captures its own index.
            int levelIndex = i + 1;
            Button btn = levelButtons[i];
            // The first button stays unlocked even if the saved value is below 1.
            bool isUnlocked = levelIndex <= maxUnlocked || levelIndex == 1;

            btn.interactable = isUnlocked;
            // A CanvasGroup is added only when the button lacks one, so that locked buttons can be
            // dimmed to 0.7 alpha.
            var canvasGroup = btn.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                canvasGroup = btn.gameObject.AddComponent<CanvasGroup>();

            canvasGroup.alpha = isUnlocked ? 1f : 0.7f;

            Text btnText = btn.GetComponentInChildren<Text>();
            if (btnText != null)
                btnText.color = isUnlocked ? Color.black : Color.red;

            // Clears earlier listeners so that calling this again does not stack handlers; locked
            // buttons are left with no handler.
            btn.onClick.RemoveAllListeners();
            if (isUnlocked)
            {
                btn.onClick.AddListener(() => {
                    PlayButtonSound();
                    SceneManager.LoadScene(levelIndex);
                });
            }
        }
    }

    private void PlayButtonSound()
    {
        if (buttonClickSound != null)
        {
            // Plays at the main camera's position, so it needs a camera tagged MainCamera in the
            // scene.
            AudioSource.PlayClipAtPoint(buttonClickSound, Camera.main.transform.position);
        }
    }
}
