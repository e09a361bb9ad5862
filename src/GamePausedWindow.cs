/*
 * A pause window: resume only closes it, while main menu closes it and then leaves for the main
 * menu.
 */
using MiroRix.UI;
using UnityEngine.UI;

public class GamePausedWindow : Window
{
    public Button resumeBtn;
    public Button mainMenuBtn;

    private void Awake()
    {
        resumeBtn.onClick.AddListener(Close);
        mainMenuBtn.onClick.AddListener(delegate
        {
            Close();
            SceneManager.instance.ReturnToMainMenu();
        });
    }
}
