/*
 * Resets the account, signs in again, and loads the Navigation scene on success; failures show the
 * standard error.
 */
using UnityEngine.SceneManagement;

public class ContinueFromReset : UnityEngine.MonoBehaviour
{
    void Start()
    {
        Account.Reset();
        LoginMessages.Player(OnSigninSuccess, ErrorPanel.DoStandardError);
    }

    void OnSigninSuccess(NetMsg.Response response)
    {
        SceneManager.LoadSceneAsync("Navigation");
    }
}
