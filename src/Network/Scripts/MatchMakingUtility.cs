/*
 * Wraps the network manager's matchmaker in coroutines that create, list, join and destroy
 * matches, and builds three larger flows from them: destroying every match with a name, joining
 * the only match with a name, and creating a match under a random four-letter name that no other
 * match shares. Each single-request coroutine fetches the matchmaker through GetMatchMaker and
 * yields the request. The composed flows store each response in local variables and read them
 * after the yield, so they rely on the callback having run once the yielded request finishes; each
 * then calls its own callback once, with a success flag, info text and result data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Match;

namespace Network.Scripts
{
    public static class MatchMakingUtility
    {
        private const string Password = "";
        private const int RequestDomain = 1;
        private const int EloScore = 0;
        private const string PublicClientAddress = "";
        private const string PrivateClientAddress = "";
        /// <summary>
        /// Generated names draw MatchNameLength characters from these 26 letters, so there are 26^4
        /// = 456,976 possible names.
        /// </summary>
        private const string MatchNameChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const int MatchNameLength = 4;
        /// <summary>
        /// Player capacity passed to CreateMatch for every match this class creates.
        /// </summary>
        private const int MatchSize = 20;

        /// <summary>
        /// One generator shared by every GenerateMatchName call, created once for the class.
        /// </summary>
        private static readonly Random Random = new Random();

        public static IEnumerator FindAndJoinMatch(MatchInfoSnapshot match, NetworkMatch.DataResponseDelegate<MatchInfo> joinMatchCallback)
        {
            var matchMaker = GetMatchMaker();

            yield return matchMaker.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, EloScore, RequestDomain, joinMatchCallback);
        }

        /// <summary>
        /// Lists matches from page 0 with up to matchCount results, filtered by matchName, and
        /// hands the list to findMatchCallback.
        /// </summary>
        public static IEnumerator FindMatchesCoroutine(string matchName, NetworkMatch.DataResponseDelegate<List<MatchInfoSnapshot>> findMatchCallback, int matchCount = 1)
        {
            var matchMaker = GetMatchMaker();

            yield return matchMaker.ListMatches(0, matchCount, matchName, false, EloScore, RequestDomain, findMatchCallback);
        }

        public static IEnumerator CreateMatchCoroutine(string matchName, NetworkMatch.DataResponseDelegate<MatchInfo> createMatchCallback)
        {
            var matchMaker = GetMatchMaker();

            // Creates an advertised match with room for MatchSize players under the given name.
            yield return matchMaker.CreateMatch(matchName, MatchSize, true, Password, PublicClientAddress, PrivateClientAddress, EloScore, RequestDomain, createMatchCallback);
        }

        /// <summary>
        /// Lists up to int.MaxValue matches filtered by matchName and destroys them one after
        /// another. The callback's flag is true only when the listing succeeded and every found
        /// match was destroyed, for example 3 found and 3 destroyed; 3 found and 2 destroyed gives
        /// false. The string list gathers the messages of every step, and the third argument lists
        /// the matches actually destroyed.
        /// </summary>
        public static IEnumerator DestroyAllCoroutine(string matchName, Action<bool, List<string>, List<MatchInfoSnapshot>> destroyAllCallback)
        {
            var destroyAllInfo = new List<string>();
            var destroyedMatches = new List<MatchInfoSnapshot>();

            var didTryFindMatches = false;
            List<MatchInfoSnapshot> foundMatches = null;
            yield return FindMatchesCoroutine(matchName, (success, info, data) =>
            {
                didTryFindMatches = success;
                foundMatches = data;

                if (!didTryFindMatches)
                {
                    destroyAllInfo.Add($"Failed attempt to find matches: {info}");
                }
            }, int.MaxValue);

            // Each destroy is awaited before the next starts, so requests go out strictly one at a
            // time.
            if (didTryFindMatches)
            {
                foreach (var match in foundMatches)
                {
                    //Lambda needs reparenting into local scope
                    var localMatch = match;

                    yield return DestroyMatchCoroutine(match, (success, info) =>
                    {
                        if (success)
                        {
                            destroyedMatches.Add(localMatch);
                            destroyAllInfo.Add(info);
                        }
                        else
                        {
                            destroyAllInfo.Add($"Failed to destroy match: {localMatch.name}. \n{info}");
                        }
                    });
                }
            }

            destroyAllCallback(didTryFindMatches && destroyedMatches.Count == foundMatches.Count, destroyAllInfo, destroyedMatches);
        }

        /// <summary>
        /// Destroys a listed match using this class's RequestDomain.
        /// </summary>
        public static IEnumerator DestroyMatchCoroutine(MatchInfoSnapshot match, NetworkMatch.BasicResponseDelegate destroyMatchCallback)
        {
            var matchMaker = GetMatchMaker();

            yield return matchMaker.DestroyMatch(match.networkId, RequestDomain, destroyMatchCallback);
        }

        /// <summary>
        /// Destroys a created or joined match using the domain stored in its MatchInfo instead of
        /// RequestDomain.
        /// </summary>
        public static IEnumerator DestroyMatchCoroutine(MatchInfo match, NetworkMatch.BasicResponseDelegate destroyMatchCallback)
        {
            var matchMaker = GetMatchMaker();

            yield return matchMaker.DestroyMatch(match.networkId, match.domain, destroyMatchCallback);
        }

        /// <summary>
        /// Case-sensitive membership test, so 'Q' passes while 'q' and '1' fail.
        /// </summary>
        public static bool IsMatchNameCharValid(char matchNameChar)
        {
            return MatchNameChars.Contains(matchNameChar);
        }

        /// <summary>
        /// Checks characters only, not length: "ABCDE" passes, and an empty string passes because
        /// All holds for no elements; a null string throws from the LINQ call.
        /// </summary>
        public static bool IsMatchNameValid(string matchName)
        {
            return matchName.All(IsMatchNameCharValid);
        }

        /// <summary>
        /// Joins a match only when the listing returns exactly one match for the name. A failed
        /// listing, zero matches or two or more matches all end with false, explaining text and a
        /// null MatchInfo, and no join is attempted.
        /// </summary>
        public static IEnumerator FindAndJoinMatch(string matchName, Action<bool, string, MatchInfo> joinMatchCallback)
        {
            var didFindAndJoinMatch = false;
            string findAndJoinMatchInfo = null;
            MatchInfo foundAndJoinedMatch = null;

            var didFindMatch = false;
            string findMatchInfo = null;
            List<MatchInfoSnapshot> foundMatches = null;
            // Asks for two results, so that a second match with the name is seen.
            yield return FindMatchesCoroutine(matchName, (success, info, data) =>
            {
                didFindMatch = success;
                findMatchInfo = info;
                foundMatches = data;
            }, 2);

            if (!didFindMatch)
            {
                findAndJoinMatchInfo = $"Failed attempt to find match: {findMatchInfo}";
            }
            else if (!foundMatches.Any())
            {
                findAndJoinMatchInfo = $"No match found for: {matchName}.";
            }
            else if (foundMatches.Count > 1)
            {
                // string.Join uses each snapshot's ToString to build the text.
                findAndJoinMatchInfo = $"Found multiple matches: {string.Join(", ", foundMatches)}.";
            }
            else
            {
                var foundMatch = foundMatches[0];

                var didJoinMatch = false;
                string joinMatchInfo = null;
                MatchInfo joinedMatch = null;
                // Resolves to the snapshot overload, which sends the join request by network id.
                yield return FindAndJoinMatch(foundMatch, (success, info, data) =>
                {
                    didJoinMatch = success;
                    joinMatchInfo = info;
                    joinedMatch = data;
                });

                if (!didJoinMatch)
                {
                    findAndJoinMatchInfo = $"Failed to join match: {joinMatchInfo}";
                }
                else
                {
                    didFindAndJoinMatch = true;
                    findAndJoinMatchInfo = joinMatchInfo;
                    foundAndJoinedMatch = joinedMatch;
                }
            }

            joinMatchCallback(didFindAndJoinMatch, findAndJoinMatchInfo, foundAndJoinedMatch);
        }

        /// <summary>
        /// Repeats a create-then-check round until the new name is unique or a request fails. Each
        /// round creates a match under a fresh random name, lists up to two matches with that name,
        /// and, if two come back, destroys its own match and draws another name. Any failed create,
        /// listing or destroy leaves the loop with false and the failure text; on success the
        /// callback gets the create info, the name and the MatchInfo.
        /// </summary>
        public static IEnumerator CreateUniqueMatchCoroutine(Action<bool, string, string, MatchInfo> createUniqueMatchCallback)
        {
            var didCreateUniqueMatch = false;
            string createUniqueMatchInfo = null;
            string createdUniqueMatchName = null;
            MatchInfo createdUniqueMatch = null;
            do
            {
                var createdMatchName = GenerateMatchName();

                var didCreateMatch = false;
                string createMatchInfo = null;
                MatchInfo createdMatch = null;
                yield return CreateMatchCoroutine(createdMatchName, (success, info, match) =>
                {
                    didCreateMatch = success;
                    createMatchInfo = info;
                    createdMatch = match;
                });

                if (!didCreateMatch)
                {
                    createUniqueMatchInfo = $"Failed to create match: {createMatchInfo}";
                    break;
                }

                var didTryFindMatches = false;
                string findMatchesInfo = null;
                List<MatchInfoSnapshot> foundMatches = null;
                // Two results are enough to tell whether any match other than the one just created
                // has this name.
                yield return FindMatchesCoroutine(createdMatchName, (success, info, matches) =>
                {
                    didTryFindMatches = success;
                    findMatchesInfo = info;
                    foundMatches = matches;

                }, 2);

                if (!didTryFindMatches)
                {
                    createUniqueMatchInfo = $"Failed attempt to find matches: {findMatchesInfo}";
                    break;
                }

                //Destroy and retry until only our match is found
                if (foundMatches.Count > 1)
                {
                    var didDestroyMatch = false;
                    string destroyMatchInfo = null;
                    // The MatchInfo overload is used so the destroy goes to the domain the created
                    // match reports.
                    yield return DestroyMatchCoroutine(createdMatch, (success, extendedInfo) =>
                    {
                        didDestroyMatch = success;
                        destroyMatchInfo = extendedInfo;
                    });

                    if (!didDestroyMatch)
                    {
                        createUniqueMatchInfo = $"Failed to destroy match: {destroyMatchInfo}";
                        break;
                    }
                }
                else
                {
                    didCreateUniqueMatch = true;
                    createUniqueMatchInfo = createMatchInfo;
                    createdUniqueMatchName = createdMatchName;
                    createdUniqueMatch = createdMatch;
                }

            } while (!didCreateUniqueMatch);

            createUniqueMatchCallback(didCreateUniqueMatch, createUniqueMatchInfo, createdUniqueMatchName, createdUniqueMatch);
        }

        /// <summary>
        /// Repeat yields the letter string four times and each copy contributes one random
        /// character; picks at indices 2, 0, 19 and 5 would give "CATF".
        /// </summary>
        private static string GenerateMatchName()
        {
            return new string(
                Enumerable.Repeat(MatchNameChars, MatchNameLength)
                .Select(s => s[Random.Next(s.Length)])
                .ToArray());
        }

        /// <summary>
        /// Starts the matchmaker on first use; later calls get back the instance already held by
        /// the network manager.
        /// </summary>
        private static NetworkMatch GetMatchMaker()
        {
            //Start match maker if it wasn't already started
            if (NetworkManager.Instance.matchMaker == null)
            {
                NetworkManager.Instance.StartMatchMaker();
            }

            return NetworkManager.Instance.matchMaker;
        }
    }
}
