/*
 * Waits until the HTTP client is no longer pending, then resets the command queue, HTTP client,
 * config, state and application, and loads the AppStart scene. m_shown then latches, so the
 * sequence runs only once.
 */
using UnityEngine;

public class UIResetConnection : MonoBehaviour
{
    private bool m_shown = false;

    protected void Update()
    {
        if (!m_shown) {
            if (SingletonMonoPersistent<GameHTTPClient>.Instance.ClientState != ClientState.Pending) {
                GameCommandQueue.Instance.Reset();
                SingletonMonoPersistent<GameHTTPClient>.Instance.Reset();
                ConfigManager.HardReset();
                StateManager.HardReset();
                SingletonMonoPersistent<GameApplication>.Instance.Reset();

                // The scene is loaded by name, using the enum value's string form.
                Application.LoadLevel(Scenes.AppStart.ToString());

                m_shown = true;
            }
        }
    }
}
