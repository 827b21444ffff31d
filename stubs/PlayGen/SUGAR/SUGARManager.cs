// Stand-in for PlayGen's SUGAR Unity client: SUGARManager and its Unity-side clients.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayGen.SUGAR.Client;
using PlayGen.SUGAR.Common;
using PlayGen.SUGAR.Contracts;
using UnityEngine;

namespace PlayGen.SUGAR.Unity
{
    public static class SUGARManager
    {
        public static ActorResponse CurrentUser { get; internal set; }
        public static ActorResponse CurrentGroup { get; private set; }
        public static int GameId => SUGARService.Data.GameId;

        public static AccountUnityClient Account { get; } = new AccountUnityClient();
        public static UserGroupUnityClient UserGroup { get; } = new UserGroupUnityClient();
        public static ResourceUnityClient Resource { get; } = new ResourceUnityClient();
        public static GameDataUnityClient GameData { get; } = new GameDataUnityClient();
        public static EvaluationUnityClient Evaluation { get; } = new EvaluationUnityClient();
        public static LeaderboardUnityClient Leaderboard { get; } = new LeaderboardUnityClient();
        public static SUGARClient Client { get; } = new SUGARClient();

        public static void SetCurrentGroup(ActorResponse group)
        {
            CurrentGroup = group;
        }

        internal static void SignIn(string name)
        {
            CurrentUser = SUGARService.SignIn(name);
            SetCurrentGroup(UserGroup.Groups.FirstOrDefault()?.Actor);
        }
    }

    public class AccountUnityClient
    {
        public void DisplayLogInPanel(Action<bool> onComplete)
        {
            var panel = UnityEngine.Object.FindObjectsOfType<BaseAccountInterface>(true).FirstOrDefault();
            if (panel == null)
            {
                Debug.LogError("No account panel found in the scene.");
                return;
            }
            panel.Show(onComplete);
        }
    }

    public class UserGroupUnityClient
    {
        public List<GroupMembershipResponse> Groups => SUGARManager.CurrentUser == null
            ? new List<GroupMembershipResponse>()
            : SUGARService.GroupsOf(SUGARManager.CurrentUser.Id).Select(g => new GroupMembershipResponse { Actor = g }).ToList();

        // All groups here belong to the one game, so joinAll and addToGame change nothing.
        public void AddGroup(int groupId, bool joinAll, bool addToGame, Action<bool> onComplete)
        {
            var success = SUGARManager.CurrentUser != null && SUGARService.Join(SUGARManager.CurrentUser.Id, groupId);
            if (success)
            {
                SUGARManager.SetCurrentGroup(Groups.First().Actor);
            }
            onComplete(success);
        }
    }

    // offlineModeOnly changes nothing: the stand-in service is always local.
    public class ResourceUnityClient
    {
        public void Add(string key, long amount, Action<bool, long> onComplete, bool offlineModeOnly = false)
        {
            Complete(user => SUGARService.Add(user, key, amount), key, onComplete);
        }

        public void Transfer(int target, string resource, long quantity, Action<bool, long> onComplete, bool offlineModeOnly)
        {
            Complete(user => SUGARService.IsGroup(target) && SUGARService.Move(user, target, resource, quantity), resource, onComplete);
        }

        public void TryTake(int target, string resource, long quantity, Action<bool, long> onComplete, bool offlineModeOnly)
        {
            Complete(user => SUGARService.IsGroup(target) && SUGARService.Move(target, user, resource, quantity), resource, onComplete);
        }

        public long GetFromCache(string key)
        {
            return SUGARManager.CurrentUser == null ? 0 : SUGARService.Quantity(SUGARManager.CurrentUser.Id, key);
        }

        private void Complete(Func<int, bool> change, string key, Action<bool, long> onComplete)
        {
            var success = SUGARManager.CurrentUser != null && change(SUGARManager.CurrentUser.Id);
            onComplete(success, GetFromCache(key));
        }
    }

    public class GameDataUnityClient
    {
        public void Send(string key, string value)
        {
            if (SUGARManager.CurrentUser == null)
            {
                Debug.LogWarning($"Not signed in: game data {key} not sent.");
                return;
            }
            SUGARService.Send(SUGARManager.CurrentUser.Id, key, value);
        }

        public void Send(string key, long value)
        {
            Send(key, value.ToString());
        }
    }

    public class EvaluationUnityClient
    {
        /// <summary>
        /// Writes the list to the log, one line per definition, where SUGAR's client shows it in
        /// its list panels.
        /// </summary>
        public void DisplayAchievementList() => Display("Achievements", SUGARService.Data.Achievements, SUGARManager.CurrentUser, false);

        public void DisplaySkillList() => Display("Skills", SUGARService.Data.Skills, SUGARManager.CurrentUser, false);

        public void DisplayGroupAchievementList() => Display("Achievements", SUGARService.Data.Achievements, SUGARManager.CurrentGroup, true);

        public void DisplayGroupSkillList() => Display("Skills", SUGARService.Data.Skills, SUGARManager.CurrentGroup, true);

        private static void Display(string title, List<SUGARService.Definition> definitions, ActorResponse actor, bool group)
        {
            if (actor == null)
            {
                Debug.LogWarning($"{title}: no current {(group ? "group" : "user")}.");
                return;
            }
            var actors = group ? SUGARService.Members(actor.Id) : new List<int> { actor.Id };
            Debug.Log($"{title} of {actor.Name}:" + string.Concat(definitions.Select(d =>
            {
                var progress = Math.Min(SUGARService.Count(actors, d.Key), d.Target);
                return $"\n  {d.Name}: {progress}/{d.Target}{(progress == d.Target ? " (completed)" : "")}";
            })));
        }
    }

    public class LeaderboardUnityClient
    {
        /// <summary>
        /// Writes the ranks to the log, where SUGAR's client opens its leaderboard panel.
        /// </summary>
        public void Display(string token, LeaderboardFilterType filterType)
        {
            var board = SUGARService.Data.Leaderboards.FirstOrDefault(l => l.Token == token);
            if (board == null)
            {
                Debug.LogError($"No leaderboard with token: {token}.");
                return;
            }
            var ranked = SUGARService.Users.Select(u => (User: u, Total: SUGARService.Count(new[] { u.Id }, board.Key)))
                .OrderByDescending(r => r.Total).ThenBy(r => r.User.Id).Select((r, i) => (Rank: i + 1, r.User, r.Total)).ToList();
            var own = ranked.FindIndex(r => r.User == SUGARManager.CurrentUser);
            var members = SUGARManager.CurrentGroup == null ? new List<int>() : SUGARService.Members(SUGARManager.CurrentGroup.Id);
            var shown = filterType == LeaderboardFilterType.Top ? ranked.Take(10)
                : filterType == LeaderboardFilterType.Near ? ranked.Where(r => own >= 0 && Math.Abs(r.Rank - 1 - own) <= 2)
                : ranked.Where(r => members.Contains(r.User.Id));
            Debug.Log($"{board.Name} ({filterType}):" + string.Concat(shown.Select(r => $"\n  {r.Rank}. {r.User.Name}: {r.Total}")));
        }
    }
}
