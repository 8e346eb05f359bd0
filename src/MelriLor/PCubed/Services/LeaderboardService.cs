/*
 * Posts scores to named leaderboards on the server and reads scores back from them. Each public
 * call checks that Start has resolved the user service and that the current user is authenticated;
 * otherwise it returns null and sends nothing. It then builds a request under the "leaderboards"
 * argument, wires a completion lambda and returns an AsyncPCubedOperation. The completion handlers
 * convert the response into a LeaderboardSubmitResult or LeaderboardReadResult, complete the
 * operation with it and then call the optional callback with the same object.
 */
using System.Collections.Generic;

using MelriLor.PCubed;

namespace MelriLor.PCubed.Services
{
	public class LeaderboardService : OnlineService
	{

		public enum ScoreRequestType
		{
			All,
			UserAndFriends,
			TopScores
		}

		/// <summary>
		/// Covers all three ScoreRequestType values; adding a value without an entry here makes
		/// RequestLeaderboard throw KeyNotFoundException on the dictionary lookup.
		/// </summary>
		private static readonly Dictionary<ScoreRequestType, string> s_scoreRequestMapping = new Dictionary<ScoreRequestType, string>()
		{
			{ ScoreRequestType.All, "all" },
			{ ScoreRequestType.UserAndFriends, "user_and_friends" },
			{ ScoreRequestType.TopScores, "all_top" }
		};

		private UserService			m_userService;

		public LeaderboardService()
		{
		}

		public override void Start( IRequestManager requestManager, IOnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = serviceManager.GetService<UserService>();
		}

		public AsyncPCubedOperation<LeaderboardSubmitResult> PostScore( long score, string leaderboardName, System.Action<LeaderboardSubmitResult> callback = null )
		{
			return PostScore(score, leaderboardName, null, callback);
		}

		public AsyncPCubedOperation<LeaderboardSubmitResult> PostScore( long score, string leaderboardName, string scoreMetaData , System.Action<LeaderboardSubmitResult> callback = null )
		{
			// When this returns null the callback is not invoked either, so callers cannot rely on
			// the callback alone to learn of the refusal.
			if( m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}
			
			Request req = new Request( "/leaderboards/post", m_userService.CurrentUser );
			AsyncPCubedOperation<LeaderboardSubmitResult> op = new AsyncPCubedOperation<LeaderboardSubmitResult>( req );
			req.SetCompleteCallback( r => OnPostScoreComplete( r, op, callback ) );

			var scoreDictionary = new Dictionary<string, object>
			{
				{ "name",		leaderboardName },
				{ "score",      score }
			};

			// Empty or null metadata is left out of the payload rather than sent as an empty
			// value.
			if (!string.IsNullOrEmpty( scoreMetaData ))
			{
				scoreDictionary[ "score_metadata" ] = scoreMetaData;
			}

			req.SetArgument( "leaderboards", scoreDictionary );

			m_requestManager.SendRequest( req );
			return op;
		}

		public AsyncPCubedOperation<LeaderboardReadResult> RequestLeaderboard(ScoreRequestType type, string leaderboardName, int maxResults, System.Action<LeaderboardReadResult> callback = null )
		{
			// Passes false for public state, metadata and forced partition retrieval.
			return RequestLeaderboard (type, leaderboardName, maxResults, false, false, false, callback);
		}
		
		public AsyncPCubedOperation<LeaderboardReadResult> RequestLeaderboard(ScoreRequestType type, string leaderboardName, int maxResults, bool withPublicUserState = false, bool withScoreMetadata = false , bool forceRetrieveUserPartition = false, System.Action<LeaderboardReadResult> callback = null )
		{
			if( m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}
			
			Request req = new Request( "/leaderboards/get", m_userService.CurrentUser );
			AsyncPCubedOperation<LeaderboardReadResult> op = new AsyncPCubedOperation<LeaderboardReadResult>( req );
			req.SetCompleteCallback( r => OnLeaderboardReadComplete( r, op, callback ) );

			req.SetArgument( "leaderboards", new Dictionary<string, object>
			{
				{ "name",		leaderboardName },
				{ "type",      	s_scoreRequestMapping[type] },
				{ "max_results", maxResults },
				{ "with_states", withPublicUserState },
				{ "force_get_partition", forceRetrieveUserPartition },
				{ "score_metadata", withScoreMetadata }
			} );

			m_requestManager.SendRequest( req );
			return op;
		}

		public AsyncPCubedOperation<LeaderboardReadResult> RequestLeaderboardRanks(List<int> ranksToRequest, string leaderboardName, bool withPublicUserState = false, bool withScoreMetaData = false, System.Action<LeaderboardReadResult> callback = null )
		{
			if( m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}
			
			Request req = new Request( "/leaderboards/get", m_userService.CurrentUser );
			AsyncPCubedOperation<LeaderboardReadResult> op = new AsyncPCubedOperation<LeaderboardReadResult>( req );
			req.SetCompleteCallback( r => OnLeaderboardReadComplete( r, op, callback ) );
			
			// Rank requests use the fixed type "ranks" and send the list of ranks instead of
			// max_results.
			req.SetArgument( "leaderboards", new Dictionary<string, object>
			                 {
				                { "name",		leaderboardName },
				                { "type",      	"ranks" },
				                { "with_states", withPublicUserState },
				                { "score_metadata", withScoreMetaData },
				                { "ranks", ranksToRequest }
			                } );
			
			m_requestManager.SendRequest( req );
			return op;
		}
		
		private void OnPostScoreComplete( Request request, AsyncPCubedOperation<LeaderboardSubmitResult> op, System.Action<LeaderboardSubmitResult> callback )
		{
			LeaderboardSubmitResult result = new LeaderboardSubmitResult();

			IList<object> submissions;
			if( request.IsSuccessful && Helpers.TryGetTypedValue<IList<object>>( request.ResponseData, "submissions", out submissions ) )
			{
				for(int i = 0; i < submissions.Count; i++)
				{
					// Stops at the first submission that fails to parse, keeping the ones added
					// before it and setting Error to a generic unknown-error status.
					if( !result.AddSubmission( submissions[i] ) )
					{
						result.Error = new RequestStatus( Error.Unknown, "Bad Data on Leaderboard Response!" );
						break;
					}
				}
			}
			else
			{
				result.Error = request.Status;
				// Covers a response that reported success but lacked a submissions array: a null
				// or Success status would otherwise hide the failure, so it becomes Unknown.
				if( result.Error == null || result.Error.PCubedError == Error.Success )
				{
					result.Error = new RequestStatus( Error.Unknown, "Bad Data on Leaderboard Response!" );
				}
			}
			
			op.Complete( result );
			if( callback != null )
			{
				callback( result );
			}
		}
		
		private void OnLeaderboardReadComplete( Request request, AsyncPCubedOperation<LeaderboardReadResult> op, System.Action<LeaderboardReadResult> callback )
		{
			// Built even for failed requests; the result's constructor records the status and
			// skips parsing in that case.
			LeaderboardReadResult result = new LeaderboardReadResult( request, request.ResponseData );
			
			op.Complete( result );
			if( callback != null )
			{
				callback( result );
			}
		}
	}
}
