/*
 * Fetches AWS identity credentials for the signed-in user by sending a "/aws/login" request and
 * parsing the reply into a CognitoAuthDetails. Start must run first to fetch the UserService.
 * Without it, or without an authenticated user, LoginToCognito returns null instead of an
 * operation. When the request finishes, the completion callback parses the response tree,
 * completes the returned operation, and then passes the result and the request status to the
 * optional caller callback.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	public class AWSServicesService : OnlineService
	{
        public class CognitoAuthDetails
        {
            public string IdentityID { get; private set; }
            public string Token { get; private set; }
            public string RoleARN { get; private set; }
            /// <summary>
            /// Returns null unless all four values exist with the expected types. "aws_creds" must
            /// be a dictionary holding string "IdentityId" and "Token", while "aws_role_arn" is
            /// read from the top-level tree, not from inside "aws_creds".
            /// </summary>
            public static CognitoAuthDetails CreateFromDataTree(IDictionary<string, object> dataTree)
            {
                string identityId, token, roleArn;
                IDictionary<string, object> auth;

                if (Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "aws_creds", out auth)
                    && Helpers.TryGetTypedValue<string>(auth, "IdentityId", out identityId)
                    && Helpers.TryGetTypedValue<string>(auth, "Token", out token)
                    && Helpers.TryGetTypedValue<string>(dataTree, "aws_role_arn", out roleArn))
                {
                    var authDetails = new CognitoAuthDetails();
                    authDetails.IdentityID = identityId;
                    authDetails.Token = token;
                    authDetails.RoleARN = roleArn;
                    return authDetails;
                }
                return null;
            }
            public override string ToString()
            {
                return string.Format("[CognitoAuthDetails: IdentityID={0}, Token={1}, RoleARN={2}]", IdentityID, Token, RoleARN);
            }
        }

	    /// <summary>
	    /// Assigned in Start and null before it, which makes LoginToCognito return null.
	    /// </summary>
	    private UserService m_userService; 

		public AWSServicesService()
		{

		}

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            m_userService = serviceManager.GetService<UserService>();
        }

        public AsyncPCubedOperation<CognitoAuthDetails> LoginToCognito(Action<CognitoAuthDetails, RequestStatus> onLoggedIn = null)
        {
			// Callers must check for a null return, since no request is sent and no callback will
			// ever run in this case.
			if (m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}
            
			Request request = new Request("/aws/login", m_userService.CurrentUser );
            var op = new AsyncPCubedOperation<CognitoAuthDetails>(request);
            // The lambda captures op, so the completion handler completes the same operation
            // object that is handed back to the caller.
            request.SetCompleteCallback( (r) => OnLoginFinished(r,op,onLoggedIn) );
			m_requestManager.SendRequest(request);
            return op;
        }

        void OnLoginFinished(Request request, AsyncPCubedOperation<CognitoAuthDetails> op, Action<CognitoAuthDetails, RequestStatus> onLoggedIn)
        {
            CognitoAuthDetails result = null;
            if (request.IsSuccessful)
            {
                result = CognitoAuthDetails.CreateFromDataTree(request.ResponseData);
            }

            // The result is null both when the request failed and when a successful response lacks
            // a field. The operation is completed before the caller's callback runs, and that
            // callback also receives the request status so the two cases can be told apart.
            op.Complete(result);

            if (onLoggedIn != null)
            {
                onLoggedIn.Invoke(result, request.Status);
            }
        }

    }
}
