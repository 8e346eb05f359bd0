/*
 * Holds one leaderboard row as read from the server: player ID, score, rank, alias and the
 * optional public state, partition and metadata, with a ToString for logging.
 */
namespace MelriLor.PCubed.Services
{
	public class LeaderboardScore
	{
		public LeaderboardScore( long userID, long score, string alias, long rank, string publicUserState = null, short? partition = null, string scoreMetaData = null )
		{
			UserID = userID;
			Score = score;
			Alias = alias;
			Rank = rank;
			PublicUserState = publicUserState;
			Partition = partition;
			ScoreMetaData = scoreMetaData;
		}

		public long UserID { get; private set; }
		public long Score { get; private set; }
		/// <summary>
		/// Unlike the other properties, Rank has a public setter, so it can be changed after
		/// construction.
		/// </summary>
		public long Rank { get; set; }
		public string Alias { get; private set; }
		public string PublicUserState { get; private set; }
		public short? Partition { get; private set; }
		public string ScoreMetaData { get; private set; }

		public override string ToString( )
		{
			return string.Format( "[LeaderboardScore: UserID={0}, Score={1}, Rank={2}, Alias={3}, PublicUserState={4}, Partition={5}, Meta={6}]", UserID, Score, Rank, Alias, PublicUserState, Partition, ScoreMetaData );
		}
	}
}
