/*
 * Turns a leaderboard read response into a list of LeaderboardScore entries plus reset and
 * partition metadata. The constructor copies the request status into Error and then parses each
 * section only when the request succeeded, so a failed read yields an empty score list and the
 * defaults set by the private constructor.
 */
using System.Collections.Generic;
using System.Globalization;
using MelriLor.PCubed;

namespace MelriLor.PCubed.Services
{
	public class LeaderboardReadResult
	{
		private List<LeaderboardScore> 		m_scores = new List<LeaderboardScore>();

		private LeaderboardReadResult()
		{
			// These defaults mean no known reset: a reset time in the far future, zero seconds, no
			// partition count and not expired.
			ResetTime = System.DateTime.MaxValue;
			ResetSeconds = 0;
			NumPartitions = null;
			IsExpired = false;
		}

		public LeaderboardReadResult( Request request, IDictionary<string,object> dataNode ) : this()
		{
			Error			= request.Status;

			IList<object> leaderboard;
			if( request.IsSuccessful && Helpers.TryGetTypedValue<IList<object>>( dataNode, "leaderboard", out leaderboard ) )
			{
				for(int i = 0; i < leaderboard.Count; i++)
				{
					// AddScore's result is ignored, so malformed entries are skipped silently.
					AddScore( leaderboard[ i ] );
				}
			}

			IDictionary<string,object> meta;
			if( request.IsSuccessful && Helpers.TryGetTypedValue<IDictionary<string,object>>( dataNode, "meta", out meta ) )
			{
				string reset;
				double resetSeconds;
				System.DateTime resetTime;
				// All three conditions must hold, otherwise the reset fields keep their defaults;
				// AssumeUniversal treats a reset_time without an offset as UTC.
				if (Helpers.TryGetTypedValue<string>(meta, "reset_time", out reset) &&
				    Helpers.TryGetTypedValue<double>(meta, "reset_seconds", out resetSeconds) &&
				    System.DateTime.TryParse (reset, System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.AssumeUniversal, out resetTime))
				{
					// The fractional part is truncated, e.g. 0.7 seconds becomes 0, which marks
					// the leaderboard expired below.
					ResetSeconds = (long)resetSeconds;
					ResetTime = resetTime;
					if (ResetSeconds <= 0)
					{
						IsExpired = true;
					}
				}

				long numPartition;
				if (Helpers.TryGetTypedValue<long>(meta, "num_partition", out numPartition ))
				{
					NumPartitions = (short)numPartition;
				}
			}

			short userPartition;
			if (request.IsSuccessful && Helpers.TryGetTypedValue( dataNode, "user_partition", out userPartition ))
			{
				UserPartition = userPartition;
			}
		}

		public RequestStatus				Error			{ get; set; }
		public IList<LeaderboardScore>		Scores			{ get { return m_scores; } }

		public System.DateTime ResetTime { get; set; }
		public long ResetSeconds { get; set; }
		public short? NumPartitions { get; set; }
		public bool IsExpired{ get; set; }
		public short? UserPartition { get; set; }

		private bool AddScore( object scoreObject )
		{
			IDictionary<string,object> score = scoreObject as IDictionary<string,object>;

			if( score == null )
			{
				return false;
			}


			long				userID;
			long				highScore;
			string 				userAlias;
			long				userRank;
			string				userPublicState;
			string				scoreMetaData;

			// user_id, score, alias and rank are required; partition, public_state and
			// score_metadata fall back to null when absent.
			if( ( Helpers.TryGetTypedValue( score, "user_id",	out userID		) ) &&
			    ( Helpers.TryGetTypedValue( score, "score",		out highScore	) ) &&
				( Helpers.TryGetTypedValue( score, "alias",		out userAlias	) ) &&
				( Helpers.TryGetTypedValue( score, "rank",		out userRank	) ) )
			{
				long? partition;
				Helpers.TryGetTypedValue<long?>(score, "partition", null, out partition );

				Helpers.TryGetTypedValue( score, "public_state", null			, out userPublicState );
				Helpers.TryGetTypedValue( score, "score_metadata", null			, out scoreMetaData );

				m_scores.Add( new LeaderboardScore( userID, highScore, userAlias, userRank, userPublicState, partition.HasValue?(short)partition.Value:(short?)null, scoreMetaData  ) );
				return true;
			}
			
			return false;
		}
	}
}
