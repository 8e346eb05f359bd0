/*
 * Models a limited-time event received as a data tree: its ID, type, raw start and end epoch
 * times, hash, free-form data, and optional lists of leaderboards and rewards. CreateFromDataTree
 * allocates an event and keeps it only if PopulateFromDataTree finds every required field.
 * GenerateDataTree writes the same keys back out, and the nested LTELeaderboard type does the same
 * for its ID and name.
 */
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	public class LimitedTimeEvent
	{
		public enum LTEType
		{
			Unknown				= 0,
			AllianceEvent		= 0x0101,
			UserEvent			= 0x0102
		}

		public class LTELeaderboard
		{
			public LTELeaderboard()
			{

			}

			public int ID{ get; private set; }
			public string Name { get; private set;}
			
			public static LTELeaderboard CreateFromDataTree( IDictionary<string,object> dataTree )
			{
				// Returns null when the tree is null or lacks either an integer id or a string
				// name.
				if( dataTree != null &&
				   Helpers.TryGetTypedValue< int >( dataTree, "id", out int id ) &&
				   Helpers.TryGetTypedValue< string >( dataTree, "name", out string name ) )
				{
					LTELeaderboard leaderboard = new LTELeaderboard();
					leaderboard.ID = id;
					leaderboard.Name = name;

					return leaderboard;
				}

				return null;
			}

			public Dictionary< string, object > ToDataTree()
			{
				Dictionary< string, object > dataTree = new Dictionary<string, object>();
				
				dataTree.Add ("id", ID);
				dataTree.Add ("name", Name);

				return dataTree;
			}

			public override string ToString( )
			{
				return string.Format( "[LTELeaderboard: ID={0}, Name={1}]", ID, Name );
			}

		}

		public int ID { get; private set; }
		public LTEType Type { get; private set; }
		public long StartTimeRaw { get; private set;}
		/// <summary>
		/// Converted on each access from StartTimeRaw rather than stored.
		/// </summary>
		public System.DateTime StartTime => Helpers.EpochTimeToUTCTime( StartTimeRaw );
		public long EndTimeRaw { get; private set; }
		public System.DateTime EndTime => Helpers.EpochTimeToUTCTime( EndTimeRaw );
		public IDictionary<string,object> Data { get; private set; }
		public string Hash { get; private set; }
		public List<LTELeaderboard> Leaderboards { get; private set; }
		public List<Reward> Rewards { get; private set; }

		public static LimitedTimeEvent CreateFromDataTree( IDictionary<string,object> dataTree )
		{
			LimitedTimeEvent lte = new LimitedTimeEvent();
			if( dataTree != null && lte.PopulateFromDataTree( dataTree ) )
			{
				return lte;
			}
			
			return null;
		}

		public bool PopulateFromDataTree( IDictionary<string,object> dataTree )
		{
			// All four required fields are checked before anything is assigned, so a false return
			// leaves the object untouched; start_time and end_time are optional and stay at zero
			// when absent.
			if( Helpers.TryGetTypedValue< int >( dataTree, "id", out int id ) &&
			    Helpers.TryGetTypedValue< string >( dataTree, "hash", out string hash ) &&
			    Helpers.TryGetTypedValue< IDictionary<string,object> >( dataTree, "data", out IDictionary<string,object> data ) &&
			    Helpers.TryGetTypedValue< int >( dataTree, "type", out int type ) )
			{
				ID = id;
				Hash = hash;
				Data = data;
			
				if( Helpers.TryGetTypedValue< long >( dataTree, "start_time", out long startTime ) )
				{
					StartTimeRaw = startTime;
				}
				
				if( Helpers.TryGetTypedValue< long >( dataTree, "end_time", out long endTime ) )
				{
					EndTimeRaw = endTime;
				}
				
				// Unrecognised type codes become Unknown, so the original number is lost, e.g. a
				// type of 5 is stored as Unknown and written back as 0.
				if (System.Enum.IsDefined ( typeof( LTEType ), type ))
				{
					Type = (LTEType)type;
				}
				else
				{
					Type = LTEType.Unknown;
				}

				// Leaderboards and Rewards stay null when their keys are absent, so callers must
				// check for null; entries that fail to parse are skipped.
				if( Helpers.TryGetTypedValue< IList<object> >(dataTree, "leaderboards", out IList<object> leaderboards ) )
				{
					Leaderboards = new List< LTELeaderboard >();
					foreach( object lb in leaderboards )
					{
						LTELeaderboard leaderboard = LTELeaderboard.CreateFromDataTree( lb as IDictionary< string, object > );
						if( leaderboard != null )
						{
							Leaderboards.Add( leaderboard );
						}
					}
				}

				if( Helpers.TryGetTypedValue< IList<object> >(dataTree, "rewards", out IList<object> rewards ) )
				{
					Rewards = new List< Reward >();
					foreach( object rw in rewards )
					{
						Reward reward = Reward.CreateFromDataTree( rw as IDictionary< string, object > );
						if( reward != null )
						{
							Rewards.Add( reward );
						}
					}
				}

				return true;
			}

			return false;
		}

		public IDictionary< string, object > GenerateDataTree()
		{
			Dictionary< string,object > dataTree = new Dictionary<string, object>();
			
			dataTree.Add( "id", ID );
			dataTree.Add( "hash", Hash );
			dataTree.Add( "data", Data );
			dataTree.Add( "type", (int)Type );
			dataTree.Add( "start_time", StartTimeRaw );
			dataTree.Add( "end_time", EndTimeRaw );

			// Empty or null lists are omitted, so an empty list read in is not written back under
			// its key.
			if( Leaderboards != null && Leaderboards.Count > 0 )
			{
				dataTree[ "leaderboards"] = Leaderboards.ConvertAll( lb => lb.ToDataTree() );
			}

			if( Rewards != null && Rewards.Count > 0 )
			{
				dataTree[ "rewards"] = Rewards.ConvertAll( r => r.ToDataTree() );
			}

			return dataTree;
		}

		public override string ToString()
		{
			// Month name, day, year, 24-hour time and the UTC offset, for readable logs.
			string dateFormat = "MMMM dd, yyyy H:mm:ss zzz";
			return string.Format("[LimitedTimeEvent: ID={0}, Type={1}, StartTime={2}, EndTime={3}, Data={4}, Hash={5}]", 
			                     ID, Type, StartTime.ToString( dateFormat ), EndTime.ToString( dateFormat ), Data, Hash);
		}
	}
}
