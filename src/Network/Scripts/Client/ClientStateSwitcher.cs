/*
 * Runs the client's state machine, where each ClientStates value maps to a scene path set on the
 * component. ChangeState exits the old state, records the new one, loads its scene if needed and
 * only then raises StateEntered. A single instance survives scene loads through the static
 * Instance, and any later copy destroys its own object. Both events receive the same data object.
 */
using Network.Scripts.Inspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Network.Scripts.Client
{
    /// <summary>
    /// Handles transitions between client states and the loading of their scenes.
    /// </summary>
    public class ClientStateSwitcher : MonoBehaviour
    {
        [BuildScenePath, SerializeField]
        private string _joinScene;

        [BuildScenePath, SerializeField]
        private string _lobbyScene;

        [BuildScenePath, SerializeField]
        private string _readyScene;

        [BuildScenePath, SerializeField]
        private string _gameScene;

        [BuildScenePath, SerializeField]
        private string _gameOverScene;

        /// <summary>
        /// Starts at default(ClientStates), which is Join. The first ChangeState therefore raises
        /// StateExited for Join before Join was ever entered.
        /// </summary>
        public ClientStates State { get; private set; }

        public static ClientStateSwitcher Instance { get; private set; }

        public event StateEnteredDelegate StateEntered;

        public event StateExitedDelegate StateExited;

        private Dictionary<ClientStates, string> _stateScenes;

        private string _currentScene;

        /// <summary>
        /// Returns at once; the change finishes over later frames. State still holds the old value
        /// right after this call, because it changes only after ExitState's one-frame wait.
        /// </summary>
        public void ChangeState(ClientStates state, object data = null)
        {
            StartCoroutine(ChangeStateCoroutine(state, data));
        }

        /// <summary>
        /// Exits the current state, then loads the new state's scene, if any, and enters it.
        /// </summary>
        public IEnumerator ChangeStateCoroutine(ClientStates state, object data = null)
        {
            yield return ExitState(State, _currentScene, data);
            State = state;
            // Awake maps every ClientStates member, so this lookup fails only for a value cast
            // from outside the enum.
            _currentScene = _stateScenes[State];
            yield return EnterState(State, _currentScene, data);
        }

        #region Lifecycle Methods
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                // The map copies the scene path strings as they stand when Awake runs, so a path
                // assigned later does not change it.
                _stateScenes = new Dictionary<ClientStates, string>
                {
                    { ClientStates.Join, _joinScene },
                    { ClientStates.Lobby, _lobbyScene },
                    { ClientStates.Ready, _readyScene },
                    { ClientStates.Game, _gameScene },
                    { ClientStates.GameOver, _gameOverScene }
                };
            }
            else
            {
                // A duplicate, such as one that arrives when another ClientManagers object is
                // loaded, removes itself and leaves the first instance in place.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a duplicate does not
            // null out the live one.
            if (Instance == this)
            {
                Instance = null;
            }
        }
        #endregion

        private IEnumerator EnterState(ClientStates enterState, string enterStateScene, object data)
        {
            // A blank path, as for Ready, keeps the current scene.
            if (!string.IsNullOrWhiteSpace(enterStateScene) && !SceneUtil.IsScenePathLoaded(enterStateScene))
            {
                // A scene that is already loaded is not reloaded, so entering a state whose scene
                // is current keeps that scene's objects. StateEntered fires only after the
                // asynchronous load completes.
                yield return SceneManager.LoadSceneAsync(enterStateScene);
            }
            StateEntered?.Invoke(enterState, data);
        }

        private IEnumerator ExitState(ClientStates exitState, string exitStateScene, object data)
        {
            // Waits one frame, so exit listeners run on the frame after ChangeState was called.
            yield return null;
            StateExited?.Invoke(exitState, data);
        }

        public delegate void StateEnteredDelegate(ClientStates enteredState, object data);

        public delegate void StateExitedDelegate(ClientStates exitedState, object data);
    }
}
