// Stand-in for PlayGen's SUGAR Unity client: the SUGAR service kept in memory, seeded from sugar-seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayGen.SUGAR.Contracts;

namespace PlayGen.SUGAR.Unity
{
    internal static class SUGARService
    {
        internal class Definition
        {
            public string Token { get; set; }
            public string Name { get; set; }
            public string Key { get; set; }
            public int Target { get; set; }
        }

        internal class Seed
        {
            public int GameId { get; set; }
            public Dictionary<string, long> NewUserResources { get; set; }
            public List<GroupResponse> Groups { get; set; }
            public List<Definition> Achievements { get; set; }
            public List<Definition> Skills { get; set; }
            public List<Definition> Leaderboards { get; set; }
        }

        internal static readonly Seed Data = JsonSerializer.Deserialize<Seed>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sugar-seed.json")),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        internal static readonly List<ActorResponse> Users = new List<ActorResponse>();

        private static readonly Dictionary<int, List<int>> _memberships = new Dictionary<int, List<int>>();
        private static readonly Dictionary<(int, string), long> _resources = new Dictionary<(int, string), long>();
        private static readonly List<(int Actor, string Key, string Value)> _gameData = new List<(int, string, string)>();

        static SUGARService()
        {
            for (var i = 0; i < Data.Groups.Count; i++)
            {
                Data.Groups[i].Id = i + 1;
            }
            // The host's reset between tests also empties this service.
            UnityEngine.EngineHost.Resetting += () =>
            {
                Users.Clear();
                _memberships.Clear();
                _resources.Clear();
                _gameData.Clear();
                SUGARManager.CurrentUser = null;
                SUGARManager.SetCurrentGroup(null);
            };
        }

        /// <summary>
        /// Sign-in needs only a name, and no password is checked, unlike SUGAR's account service.
        /// An unknown name creates a user on the spot with the seed's starting resources. User ids
        /// start after the last group id, so the two never collide.
        /// </summary>
        internal static ActorResponse SignIn(string name)
        {
            var user = Users.FirstOrDefault(u => u.Name == name);
            if (user == null)
            {
                user = new ActorResponse { Id = Data.Groups.Count + Users.Count + 1, Name = name };
                Users.Add(user);
                _memberships[user.Id] = new List<int>();
                foreach (var resource in Data.NewUserResources)
                {
                    _resources[(user.Id, resource.Key)] = resource.Value;
                }
            }
            return user;
        }

        internal static bool IsGroup(int id) => Data.Groups.Any(g => g.Id == id);

        internal static List<GroupResponse> GroupsOf(int userId) =>
            _memberships[userId].Select(id => Data.Groups.First(g => g.Id == id)).ToList();

        internal static List<int> Members(int groupId) =>
            _memberships.Where(m => m.Value.Contains(groupId)).Select(m => m.Key).ToList();

        internal static bool Join(int userId, int groupId)
        {
            if (!IsGroup(groupId))
            {
                return false;
            }
            if (!_memberships[userId].Contains(groupId))
            {
                _memberships[userId].Add(groupId);
            }
            return true;
        }

        internal static bool TryGet(int actorId, string key, out long quantity) => _resources.TryGetValue((actorId, key), out quantity);

        internal static long Quantity(int actorId, string key) => TryGet(actorId, key, out var quantity) ? quantity : 0;

        internal static bool Add(int actorId, string key, long amount)
        {
            var quantity = Quantity(actorId, key) + amount;
            if (quantity < 0)
            {
                return false;
            }
            _resources[(actorId, key)] = quantity;
            return true;
        }

        internal static bool Move(int from, int to, string key, long quantity) =>
            quantity >= 1 && quantity <= Quantity(from, key) && Add(from, key, -quantity) && Add(to, key, quantity);

        internal static void Send(int actorId, string key, string value) => _gameData.Add((actorId, key, value));

        // Progress and leaderboard totals count the entries stored for the key.
        internal static int Count(IEnumerable<int> actors, string key) =>
            _gameData.Count(d => d.Key == key && actors.Contains(d.Actor));
    }
}
