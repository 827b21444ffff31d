using Network.Scripts.Inspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Network.Scripts.Server
{
    /// <summary>
    /// Handles transitions between different server stats and the loading-in of their appropriate scenes.
    /// </summary>
    public class ServerStateSwitcher : MonoBehaviour
    {
        [BuildScenePath, SerializeField]
        private string _createMatchScene;

        [BuildScenePath, SerializeField]
        private string _lobbyScene;

        [SerializeField, BuildScenePath]
        private string _gameScene;

        [SerializeField, BuildScenePath]
        private string _gameOverScene;

        /// <summary>
        /// The current server state.
        /// </summary>
        public ServerStates State { get; private set; }

        /// <summary>
        /// Handles all mappings from server states to their respective scenes.
        /// </summary>
        private Dictionary<ServerStates, string> _stateScenes;

        /// <summary>
        /// The switcher has a static instance because it persists between scenes.
        /// </summary>
        public static ServerStateSwitcher Instance { get; private set; }

        /// <summary>
        /// The current stage being loaded. This may be useful for troubleshooting.
        /// </summary>
        private string _currentScene;

        /// <summary>
        /// Notifies all of potential modules that the current active state was changed.
        /// </summary>
        public event StateEnteredDelegate StateEntered;

        /// <summary>
        /// Notifies all of the potential modules that the state was exited.
        /// </summary>
        public event StateExitedDelegate StateExited;

        /// <summary>
        /// Public method used to make a request for a state change.
        /// </summary>
        /// <param name="state">The state which is being changed to.</param>
        /// <param name="data">Potential data accompanying the change.</param>
        public void ChangeState(ServerStates state, object data = null)
        {
            // The coroutine runs on this persistent object, so it keeps running across the scene
            // load it triggers. StartCoroutine runs synchronously until the first yield.
            StartCoroutine(ChangeStateCoroutine(state, data));
        }

        /// <summary>
        /// Used to change between states of the game.
        /// </summary>
        /// <param name="state">The state we are switching to.</param>
        public IEnumerator ChangeStateCoroutine(ServerStates state, object data = null)
        {
            // Exit is reported with the old state and scene before State changes. On the first
            // call these are the enum's default value and a null scene.
            yield return ExitState(State, _currentScene, data);
            State = state;
            // Throws KeyNotFoundException for any state not mapped in Awake.
            _currentScene = _stateScenes[State];
            yield return EnterState(State, _currentScene, data);
        }

        #region Lifecycle Methods
        /// <summary>
        /// Used to add the proper mapyping to the state scene pathing.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                // Keeps the switcher alive through the single-mode scene loads it triggers.
                DontDestroyOnLoad(gameObject);
                // Built once from the serialized paths, so a state added to the enum also needs an
                // entry here.
                _stateScenes = new Dictionary<ServerStates, string>
                {
                    { ServerStates.CreateMatch, _createMatchScene },
                    { ServerStates.Lobby, _lobbyScene},
                    { ServerStates.Game, _gameScene },
                    { ServerStates.GameOver, _gameOverScene}
                };
            }
            else
            {
                // A second switcher, for example from reloading the scene that holds one, removes
                // itself.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Clears the static instance when this switcher is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // A destroyed duplicate must not clear the live instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }
        #endregion

        /// <summary>
        /// Sends out a notification to all listeners that we have entered a certain state.
        /// </summary>
        /// <param name="enterState">The state we have entered.</param>
        private IEnumerator EnterState(ServerStates enterState, string enterStateScene, object data)
        {
            // A blank path or an already loaded scene skips loading, but listeners are still
            // notified.
            if (!string.IsNullOrWhiteSpace(enterStateScene) && !SceneUtil.IsScenePathLoaded(enterStateScene))
            {
                // Waits for the load to finish, so listeners run after the new scene has loaded.
                yield return SceneManager.LoadSceneAsync(enterStateScene);
            }
            StateEntered?.Invoke(enterState, data);
        }

        /// <summary>
        /// Reports to all listeners that we have exited the state.
        /// </summary>
        private IEnumerator ExitState(ServerStates exitState, string exitStateScene, object data)
        {
            // Defers the exit notification by a frame, so listeners never run inside the
            // ChangeState call.
            yield return null;
            StateExited?.Invoke(exitState, data);
        }

        /// <summary>
        /// Describes the data packaged alongside the state change.
        /// </summary>
        /// <param name="data">The data class being passed through.</param>
        public delegate void StateEnteredDelegate(ServerStates enteredState, object data);

        public delegate void StateExitedDelegate(ServerStates exitedState, object data);
    }
}
