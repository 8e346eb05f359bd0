/*
 * Wraps the inbox endpoints: it refreshes the user's messages into a local list, marks a single
 * message read, and sends a message to another user with an optional push notification. Each
 * public call builds a Request for the current user from UserService, wraps it in an
 * AsyncPCubedOperation, registers a completion lambda and sends it through the request manager,
 * returning the operation at once. The private handlers complete the operation first and then
 * invoke the caller's optional callback with the same success flag. Start must run before any
 * request method, since it resolves the user service they all read.
 */
using System.Collections.Generic;

using MelriLor.PCubed;

namespace MelriLor.PCubed.Services.Deprecated.V1
{
	/// <summary>
	/// An interface that exists only to let Message (almost) get its hands on this service until it can be refactored
	/// </summary>
	public interface IMessageMarkReadService
	{
		/// <summary>
		/// Implementations may return null instead of an operation, as MessagingService does for
		/// messages not addressed to a user.
		/// </summary>
		AsyncPCubedOperation<bool> MarkMessageRead( Message message, System.Action<bool, int, Message.MessageRecipientType> messageMarkedRead = null );
	}

	public class MessagingService : OnlineService, IMessageMarkReadService
	{
		private UserService			m_userService;
		/// <summary>
		/// Replaced wholesale on each successful refresh; the Messages property hands out this same
		/// list, so holders see the clear and refill in place.
		/// </summary>
		private List<Message>		m_messages = new List<Message>();

		public MessagingService()
		{
		}

		public List<Message> Messages
		{
			get { return m_messages; }
		}



		public override void Start( IRequestManager requestManager, IOnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = serviceManager.GetService<UserService>();
		}


		public AsyncPCubedOperation<bool> RefreshMessages( System.Action<bool> messageDataReceived = null )
		{
			Request req;

			req	= new Request( "/inbox/get", m_userService.CurrentUser );

			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>( req );
			req.SetCompleteCallback( r => OnMessagesRefreshed( r, op, messageDataReceived ) );
			m_requestManager.SendRequest( req );

			return op;
		}

		public AsyncPCubedOperation<bool> MarkMessageRead( Message message, System.Action<bool, int, Message.MessageRecipientType> messageMarkedRead = null )
		{
			// Only user-addressed messages go to the server; for any other recipient type no
			// request is sent, null is returned and the callback is never called, so callers must
			// null-check.
			if (message.RecipientType != Message.MessageRecipientType.User)
			{
				return null;
			}

			Request req;
			
			req	= new Request( "/inbox/set_message_read", m_userService.CurrentUser );

			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>( req );
			req.SetArgument( "id", message.TypedMessageID );
			// The message ID is captured here so the callback can report it, because the handler
			// only receives the request.
			req.SetCompleteCallback( r => OnMessageMarkedRead( r, message.TypedMessageID, op, messageMarkedRead ) );
			m_requestManager.SendRequest( req );

			return op;
		}

		public AsyncPCubedOperation<bool> SendUserMessage( long destinationUserId, IDictionary<string, object> content, int messageType, int expiryDays, System.Action<bool, long> messageSentCallback = null )
		{
			return SendUserMessageWithPush( destinationUserId, content, messageType, expiryDays, null, null, null, messageSentCallback );
		}

		public AsyncPCubedOperation<bool> SendUserMessageWithPush(long destinationUserId, IDictionary<string, object> content, int messageType, int expiryDays, string pushTitle = null, string pushMessage = null, string pushDeeplink = null, System.Action<bool, long> messageSentCallback = null)
		{
			Request req;
			
			req	= new Request( "/inbox/user_send_user_message", m_userService.CurrentUser );

			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>( req );
			req.SetCompleteCallback( r => OnMessageSent( r, destinationUserId, op, messageSentCallback ) );
			req.SetArgument("content", content );
			req.SetArgument("type", messageType );
			req.SetArgument("user_id", destinationUserId );
			req.SetArgument("expiry_days", expiryDays );

			// The push payload is attached only when both title and message are non-empty; a
			// deeplink alone, or a title without a message, sends the inbox message with no push.
			if (!string.IsNullOrEmpty (pushTitle) && !string.IsNullOrEmpty (pushMessage))
			{
				var pushNotification = new Dictionary<string, object>
				{
					{"title", pushTitle },
					{"message", pushMessage }
				};
				
				if (!string.IsNullOrEmpty (pushDeeplink))
				{
					pushNotification [ "deeplink" ] = pushDeeplink;
				}
				
				req.SetArgument ("push_notification", pushNotification);
			}

			m_requestManager.SendRequest( req );

			return op;
		}

		private void OnMessagesRefreshed( Request req, AsyncPCubedOperation<bool> op, System.Action<bool> messageDataReceived )
		{
			if( req.IsSuccessful )
			{
				// The old list is cleared only on success, so a failed refresh keeps the previous
				// messages; a success without a messages array leaves the list empty.
				m_messages.Clear();

				IList<object> messages;
				if( Helpers.TryGetTypedValue<IList<object>>( req.ResponseData, "messages", out messages ) )
				{
					for( int i = 0; i < messages.Count; i++ )
					{
						IDictionary<string, object> messageContent = messages[i] as IDictionary<string, object>;



						Message m = Message.CreateFromDataTree(this, messageContent);
						// Entries the factory cannot turn into a Message are dropped, so the list
						// can be shorter than the server array.
						if( m != null )
						{
							m_messages.Add( m );
						}
					}
				}
			}

			op.Complete( req.IsSuccessful );
			
			if( messageDataReceived != null )
			{
				messageDataReceived( req.IsSuccessful );
			}
		}
		
		private void OnMessageMarkedRead( Request request, int messageId, AsyncPCubedOperation<bool> op, System.Action<bool, int, Message.MessageRecipientType> messageMarkedRead )
		{
			op.Complete( request.IsSuccessful );

			if( messageMarkedRead != null )
			{
				messageMarkedRead( request.IsSuccessful, messageId, Message.MessageRecipientType.User );
			}
		}


		private void OnMessageSent( Request req, long userId, AsyncPCubedOperation<bool> op, System.Action<bool, long> messageSentCallback )
		{
			op.Complete( req.IsSuccessful );
			
			if( messageSentCallback != null )
			{
				messageSentCallback( req.IsSuccessful, userId );
			}
		}

	}
}
