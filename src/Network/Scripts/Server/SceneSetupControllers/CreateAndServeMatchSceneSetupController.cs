/*
 * Clears all matches left under the fixed name MatchName, retrying after failures, and only then
 * creates and serves a fresh match with that name. If every attempt fails it logs an error and
 * creates nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace Network.Scripts.Server.SceneSetupControllers
{
    public class CreateAndServeMatchSceneSetupController : MonoBehaviour
    {
        public const string MatchName = "DevMatch";

        [SerializeField]
        private int _destroyMatchDelay = 5;

        [SerializeField]
        private int _destroyMatchAttemptMax = 10;

        /// <summary>
        /// Each round succeeds only when the listing works and every match found is destroyed. With
        /// the defaults of 10 attempts and 5 seconds, a run where every round fails makes 10 rounds
        /// and waits 5 seconds after each, about 50 seconds of waiting, before giving up.
        /// </summary>
        private IEnumerator Start()
        {
            var destroyMatchAttemptCount = 0;
            var didAttemptDestroyMatches = false;
            while (destroyMatchAttemptCount < _destroyMatchAttemptMax && !didAttemptDestroyMatches)
            {
                yield return ServerNetworkManager.Instance.DestroyAllMatchesCoroutine(MatchName, (success, infos, destroyedMatches) =>
                {
                    // A successful round ends the loop.
                    didAttemptDestroyMatches = success;

                    if (success)
                    {
                        Debug.Log($"Destroyed {destroyedMatches.Count}/{infos.Count} matches wth the name: {MatchName}.");
                    }
                    else
                    {
                        Debug.LogWarning($"Failed to destroy all matches: {string.Join("\n", infos)}");
                    }
                });

                // The wait happens only after a failed round, so a first-round success goes
                // straight to creation.
                if (!didAttemptDestroyMatches)
                {
                    destroyMatchAttemptCount++;
                    yield return new WaitForSeconds(_destroyMatchDelay);
                }
            }

            if (didAttemptDestroyMatches)
            {
                // Runs only after a successful clearing round, so no leftover match with this name
                // was found undestroyed.
                yield return ServerNetworkManager.Instance.CreateAndServeMatchCoroutine(MatchName, (success, info, match) =>
                {
                    if (success)
                    {
                        Debug.Log($"Created and serving match: {MatchName}.");
                    }
                    else
                    {
                        Debug.LogError($"Failed to create and serve match: {MatchName}. \n{info}");
                    }
                });
            }
            else
            {
                Debug.LogError("Failed to destroy all matches.");
            }
        }
    }
}
