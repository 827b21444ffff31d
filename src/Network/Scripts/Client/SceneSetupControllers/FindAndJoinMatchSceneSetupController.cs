/*
 * Keeps trying to find and join the fixed match name through ClientNetworkManager. It waits
 * _retryDelaySeconds between failed attempts and gives up with an error after _maxRetryCount
 * failures.
 */
using System.Collections;
using ExecutionOrderAttributes;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace Network.Scripts.Client.SceneSetupControllers
{
    [ExecuteAfter(typeof(ClientNetworkManager))]
    public class FindAndJoinMatchSceneSetupController : MonoBehaviour
    {
        [SerializeField] private int _maxRetryCount = 100;
        [SerializeField] private int _retryDelaySeconds = 5;

        private IEnumerator Start()
        {
            int retryCount = 0;
            bool didJoinMatch = false;
            string joinMatchInfo = null;

            var matchName = "DevMatch";

            do
            {
                // The first pass runs with no delay; with the defaults, 100 failures make 100
                // attempts and 99 waits.
                if (!didJoinMatch && retryCount > 0)
                {
                    yield return new WaitForSeconds(_retryDelaySeconds);
                }

                // The callback writes to the captured locals, so the loop condition sees this
                // attempt's result once the yielded enumerator has finished.
                yield return ClientNetworkManager.Instance.FindAndJoinMatch(matchName, (success, info, match) =>
                {
                    didJoinMatch = success;
                    joinMatchInfo = info;

                    if (success)
                    {
                        Debug.Log($"Found and joined match: {matchName}.");
                    }
                    else
                    {
                        // The count shown is taken before the increment, so the first failure
                        // reads Retry: 0/100.
                        Debug.LogWarning($"Failed to find and join match: {matchName}. \n{joinMatchInfo}. \n " +
                                         $"Retry: {retryCount}/{_maxRetryCount}");
                        retryCount++;
                    }
                });



            } while (!didJoinMatch && retryCount < _maxRetryCount);

            if (!didJoinMatch)
            {
                Debug.LogError($"Failed to find and join match: {matchName}. \n{joinMatchInfo}");
            }
        }
    }
}
