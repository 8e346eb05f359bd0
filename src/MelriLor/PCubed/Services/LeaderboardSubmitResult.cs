/*
 * Collects the per-leaderboard outcome of a score post, one Submission per entry the server
 * returned, plus an Error status that the caller sets when parsing or the request fails.
 */
using System.Collections.Generic;
using MelriLor.PCubed;

namespace MelriLor.PCubed.Services
{
	public class LeaderboardSubmitResult
	{
		public struct Submission
		{
			public string				Name;
			public bool					IsHighScore;
			public long					Rank;
			public long					HighestScore;
			public short?				Partition;
		}
		
		private List<Submission> 			m_submissions = new List<Submission>();
		
		public LeaderboardSubmitResult()
		{
		}
		
		public RequestStatus			Error		{ get; set; }
		public IList<Submission>		Submissions	{ get { return m_submissions; } }

		public bool AddSubmission( object submissionSource )
		{
			IDictionary<string,object> submission = submissionSource as IDictionary<string,object>;

			if( submission != null )
			{
				Submission s = new Submission();
				// name, rank, highscore and score are all required; a missing one or a
				// non-dictionary entry returns false and adds nothing, while partition is optional
				// and stays null.
				if( 
					( Helpers.TryGetTypedValue( submission, "name",			out s.Name			) ) &&
					( Helpers.TryGetTypedValue( submission, "rank",	        out s.Rank			) ) &&
					( Helpers.TryGetTypedValue( submission, "highscore",	out s.IsHighScore	) ) &&
					( Helpers.TryGetTypedValue( submission, "score",	    out s.HighestScore	) ) )
				{
					long partition;
					if (Helpers.TryGetTypedValue (submission, "partition", out partition) )
					{
						s.Partition = ( short )partition;
					}
		
					m_submissions.Add( s );
					return true;
				}
			}
			
			return false;
		}
	}
}
