// Stand-in for PlayGen's SUGAR Unity client: the response contracts and the leaderboard filter.
namespace PlayGen.SUGAR.Contracts
{
    public class ActorResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class GroupResponse : ActorResponse
    {
    }

    public class GroupMembershipResponse
    {
        public ActorResponse Actor { get; set; }
    }

    public class ResourceResponse
    {
        public long Quantity { get; set; }
    }
}

namespace PlayGen.SUGAR.Common
{
    public enum LeaderboardFilterType
    {
        Top,
        Near,
        GroupMembers
    }
}
