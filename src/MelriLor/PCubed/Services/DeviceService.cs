/*
 * Reports this device's identity and its push token to the server after the user logs in. Start
 * hooks UserService.LoginChanged, and an authenticated login sends the device details. Once that
 * succeeds, the service subscribes a single time to the push system's DeviceRegistered event and
 * sends the push token if one exists. Later DeviceRegistered events also send the token if it has
 * not gone out yet. m_pushTokenSent is never reset, so each instance sends the token at most once.
 */
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	public class DeviceService : OnlineService
	{
		private bool		m_pushTokenSent;
		private bool		m_attachedToPushService;

		private UserService 	m_userService;

		private const string SetURL 		= "/device/set";
		private const string PushURL 		= "/device/register/apn";

		public DeviceService()
		{
		}

		private string DeviceIDType
		{
			get
			{
				return "odin1_id";
			}
		}

		private string PushChannel
        {
			get
			{
				return "android";
			}
		}


		public override void Start( IRequestManager requestManager, IOnlineServiceManager serviceManager )
		{
			base.Start( requestManager, serviceManager );

			m_userService = serviceManager.GetService<UserService>();
			m_userService.LoginChanged += OnLoginChanged;
		}
		
		public void RegisterDeviceInformation()
		{
			// No request is made without a device identifier; the push-token path checks the same
			// value.
			if( string.IsNullOrEmpty( Parameters.UDID ) )
			{
				return;
			}

			Request req = new Request( SetURL, m_userService.CurrentUser, OnRegisterComplete );
			req.SetArgument( "device_id_type",			DeviceIDType			);
			req.SetArgument( "device_identifier",			Parameters.UDID				);
			req.SetArgument( "device_type",				Parameters.DeviceType		);
			req.SetArgument( "device",					Parameters.DeviceName		);
			req.SetArgument( "os_version",				Parameters.OsVersion		);
			req.SetArgument( "locale",				Parameters.Locale			);
			req.SetArgument( "carrier",				Parameters.Carrier			);
			req.SetArgument( "security_score",			Parameters.SecurityScore	);
			m_requestManager.SendRequest( req );
		}
		
		public void RegisterPushTokenInformation()
		{
			if( string.IsNullOrEmpty( Notifications.PushNotifications.Instance.PushToken ) ||
				string.IsNullOrEmpty( Parameters.UDID ) ||
				string.IsNullOrEmpty( PushChannel ) )
			{
				return;
			}

			Request req = new Request( PushURL, m_userService.CurrentUser );
			req.SetArgument( "device_id_type",			DeviceIDType							);
			req.SetArgument( "device_identifier",			Parameters.UDID				);
			req.SetArgument( "push_token",				Notifications.PushNotifications.Instance.PushToken		);
			req.SetArgument( "channel",				PushChannel							);
			m_requestManager.SendRequest( req );

			// Set as soon as the request is queued, without waiting for its result, so a failed
			// upload is not retried by either trigger.
			m_pushTokenSent = true;
		}
		
		private void OnLoginChanged( User user )
		{
			if( user != null && user.IsAuthenticated )
			{
				RegisterDeviceInformation();
			}
		}
		
		private void OnRegisterComplete( Request request )
		{
			if( request.IsSuccessful )
			{
				// Guards against adding the handler again on every later successful registration,
				// e.g. after a second login.
				if( !m_attachedToPushService )
				{
					MelriLor.Notifications.PushNotifications.Instance.DeviceRegistered += OnDeviceRegistered;
					m_attachedToPushService = true;
				}

				if( !m_pushTokenSent && !string.IsNullOrEmpty( 	MelriLor.Notifications.PushNotifications.Instance.PushToken ) )
				{
					RegisterPushTokenInformation();
				}
			}
		}

		private void OnDeviceRegistered( string data )
		{
			if (!m_pushTokenSent)
			{
				RegisterPushTokenInformation();
			}
		}
	}
}
