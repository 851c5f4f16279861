/*
 * Full-screen panel that hosts a minigame loaded as the "TheGame" scene from the "thegame" asset
 * bundle. Opening starts the async load. The loaded game is handed in through SetUpTheGame, which
 * reports level-ups to the server. Closing unloads the bundle and destroys the game object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MiniJSON;
using TMPro;

public class TheGameLauncherPanel : UIPanel
{
	public Button btnClose;
    public Button btnToggleCamera;
    public TextMeshProUGUI levelTxt;

	TheGame theGame;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	void Start()
	{
		btnClose.onClick.AddListener(Close);
        // The camera toggle stays hidden until ShowCameraButton is called.
        btnToggleCamera.gameObject.SetActive(false);
        btnToggleCamera.onClick.AddListener(ToggleCamera);
	}

    protected override void OnEnter()
    {
        base.OnEnter();
        StartCoroutine(LoadTheGame());
    }

    protected override void OnExit()
    {
        AssetBundleManager.instance.UnloadAssetBundle("thegame");

        if (theGame != null)
        {
            DestroyImmediate(theGame.gameObject);
        }

        base.OnExit();
    }

    IEnumerator LoadTheGame()
    {
        AssetBundleLoadOperation op = AssetBundleManager.instance.LoadLevelAsync("thegame", "TheGame", true);
        // Polls once per frame. The coroutine only waits for the load to finish and does nothing
        // afterwards.
        while (!op.IsDone())
        {
            yield return null;
        }
    }

    public void SetUpTheGame(TheGame g)
    {
        theGame = g;
        if (theGame != null)
        {
            theGame.OnLevelUp = delegate(int level)
            {
                // Only new highs reach the server. With a stored level of 3, reaching 2 only
                // updates the label, while reaching 4 sends a completion.
                if (level > Account.Instance.character.tng_the_game_level)
                {
                    LoginMessages.CompleteTNGTheGameLevel(level, null, ErrorPanel.DoStandardError);
                }

                // Change level display
                if (levelTxt != null)
                {
                    levelTxt.text = string.Format("Level {0}", level);
                }
            };
        }

        // If we've never played before, set our level to 1, updating where we started.
        if (Account.Instance.character.tng_the_game_level == 0)
        {
            LoginMessages.CompleteTNGTheGameLevel(1, null, ErrorPanel.DoStandardError);
        }
    }

    public void ToggleCamera()
    {
        if (theGame != null)
        {
            theGame.ToggleCamera();
        }
    }

    public void ShowCameraButton()
    {
        btnToggleCamera.gameObject.SetActive(true);
    }
}
