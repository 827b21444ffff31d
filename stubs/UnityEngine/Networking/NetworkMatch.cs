// Stand-in for UNET's matchmaker (Unity's online match service): match records are JSON files in the folder MATCHMAKER_DIR, shared by the processes of this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace UnityEngine.Networking.Match
{
    public enum NetworkID : ulong
    {
    }

    public class MatchInfo
    {
        public NetworkID networkId { get; internal set; }
        public int domain { get; internal set; }
        public string address { get; internal set; }
        public int port { get; internal set; }
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; internal set; }
        public string name { get; internal set; }

        public override string ToString() => $"{name} (networkId: {networkId})";
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        private record Record(ulong Id, long Created, string Name, int Domain, string Address, int Port);

        /// <summary>
        /// Here only the name and domain are kept, and the port comes from a loopback listener that
        /// is opened and closed at once; unlike Unity's service, the match size and password set no
        /// limit on who joins.
        /// </summary>
        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            return Request(callback, dir =>
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var record = new Record((ulong)System.Random.Shared.NextInt64(long.MaxValue), DateTime.UtcNow.Ticks, matchName ?? string.Empty, requestDomain, "127.0.0.1", port);
                var file = PathOf(dir, (NetworkID)record.Id);
                File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(record));
                File.Move(file + ".tmp", file);
                return (true, $"Created match {matchName}.", Info(record));
            });
        }

        /// <summary>
        /// Private matches are not filtered out here even when asked, unlike in Unity's service,
        /// and the Elo target is ignored.
        /// </summary>
        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            return Request(callback, dir => (true, string.Empty, Directory.GetFiles(dir, "*.json")
                .Select(Load)
                .Where(r => r != null && r.Domain == requestDomain && r.Name.Contains(matchNameFilter ?? string.Empty))
                .OrderBy(r => r.Created).ThenBy(r => r.Id)
                .Skip((int)Math.Min((long)startPageNumber * resultPageSize, int.MaxValue))
                .Take(resultPageSize)
                .Select(r => new MatchInfoSnapshot { networkId = (NetworkID)r.Id, name = r.Name })
                .ToList()));
        }

        /// <summary>
        /// The password is not checked here, unlike in Unity's service: any match whose record file
        /// can be read is joined.
        /// </summary>
        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            return Request(callback, dir => Load(PathOf(dir, netId)) is Record record
                ? (true, $"Joined match {record.Name}.", Info(record))
                : (false, $"Match {netId} not found.", null));
        }

        public Coroutine DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback)
        {
            return Request<object>((success, info, _) => callback?.Invoke(success, info), dir =>
            {
                var file = PathOf(dir, netId);
                if (!File.Exists(file))
                {
                    return (false, $"Match {netId} not found.", null);
                }
                File.Delete(file);
                return (true, $"Destroyed match {netId}.", null);
            });
        }

        private Coroutine Request<T>(DataResponseDelegate<T> callback, Func<string, (bool, string, T)> work) => StartCoroutine(Answer(callback, work));

        // Answers one frame later, as the online service would.
        private static IEnumerator Answer<T>(DataResponseDelegate<T> callback, Func<string, (bool, string, T)> work)
        {
            yield return null;
            var dir = Environment.GetEnvironmentVariable("MATCHMAKER_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Path.GetTempPath(), "unet-matchmaker");
            }
            (bool, string, T) result;
            try
            {
                Directory.CreateDirectory(dir);
                result = work(dir);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                result = (false, $"Matchmaker folder {dir} can't be used: {e.Message}", default);
            }
            callback?.Invoke(result.Item1, result.Item2, result.Item3);
        }

        private static string PathOf(string dir, NetworkID netId) => Path.Combine(dir, $"{(ulong)netId}.json");

        private static MatchInfo Info(Record record) => new MatchInfo { networkId = (NetworkID)record.Id, domain = record.Domain, address = record.Address, port = record.Port };

        private static Record Load(string file)
        {
            try
            {
                return JsonSerializer.Deserialize<Record>(File.ReadAllText(file));
            }
            catch (Exception e) when (e is FileNotFoundException || e is JsonException)
            {
                return null;
            }
        }
    }
}
