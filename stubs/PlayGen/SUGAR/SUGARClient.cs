// Stand-in for PlayGen's SUGAR Unity client: the direct service client (groups and resources).
using System.Collections.Generic;
using System.Linq;
using PlayGen.SUGAR.Contracts;
using PlayGen.SUGAR.Unity;

namespace PlayGen.SUGAR.Client
{
    public class SUGARClient
    {
        public GroupClient Group { get; } = new GroupClient();
        public ResourceClient Resource { get; } = new ResourceClient();
    }

    public class GroupClient
    {
        public IEnumerable<GroupResponse> Get(string name)
        {
            return SUGARService.Data.Groups.Where(g => g.Name.Contains(name)).ToList();
        }
    }

    public class ResourceClient
    {
        public IEnumerable<ResourceResponse> Get(int gameId, int actorId, string key)
        {
            var entries = new List<ResourceResponse>();
            if (gameId == SUGARService.Data.GameId && SUGARService.TryGet(actorId, key, out var quantity))
            {
                entries.Add(new ResourceResponse { Quantity = quantity });
            }
            return entries;
        }
    }
}
