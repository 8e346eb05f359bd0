/*
 * Creates, lists and deletes server-side blobs for the authenticated user. Each public method
 * returns null when Start found no UserService or the user is not authenticated. Otherwise it
 * builds a Request, wraps it in an AsyncPCubedOperation, and registers a completion callback
 * before sending. When the request finishes, that callback parses the response, completes the
 * operation and then invokes the optional caller callback. Start must run before any request
 * method is used.
 */
using System;
using System.Collections.Generic;
using MelriLor.PCubed;

namespace MelriLor.PCubed.Services
{
	public class BlobService : OnlineService
    {
        private UserService m_userService; 
		public BlobService()
		{
		}

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            m_userService = serviceManager.GetService<UserService>();
        }

        /// <summary>
        /// awsAuth must be non-null, since its IdentityID is read directly and sent as
        /// "aws_identity" together with the blob type.
        /// </summary>
        public AsyncPCubedOperation<BlobDescription> GetNewBlob(string type, AWSServicesService.CognitoAuthDetails awsAuth, Action<BlobDescription> onNewBlobRetrieved = null)
        {
			if (m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}

			Request request = new Request("/blob/get_new", m_userService.CurrentUser );
            request.SetArgument("type", type);
            request.SetArgument("aws_identity", awsAuth.IdentityID);
            var op = new AsyncPCubedOperation<BlobDescription>(request);

            request.SetCompleteCallback( (r)=> OnNewBlobRetrieved(r, op, onNewBlobRetrieved) );
			m_requestManager.SendRequest(request);
            return op;
        }

        public AsyncPCubedOperation<List<BlobDescription>> GetBlobs(string type, Action<List<BlobDescription>> onUserBlobsRetrieved = null)
        {
			if (m_userService == null || !m_userService.IsCurrentUserAuthenticated )
			{
				return null;
			}
            
			Request request = new Request("/blob/get", m_userService.CurrentUser );
            // A null or empty type sends no "type" argument at all, rather than an empty one.
            if ( !string.IsNullOrEmpty(type))
            {
			    request.SetArgument("type", type);
            }
            var op = new AsyncPCubedOperation<List<BlobDescription>>(request);

            request.SetCompleteCallback( (r)=> OnUserBlobsRetrieved(r, op,onUserBlobsRetrieved)  );
			m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// The type is always sent, even when null. A null id list is omitted, but an empty list is
        /// still sent as an argument.
        /// </summary>
        public AsyncPCubedOperation<bool> DeleteBlobs(string type, List<int> specificIds, List<int> excludedIds, Action<bool> onDeleteFinished = null)
        {
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
            {
                return null;
            }

            Request request = new Request("/blob/delete", m_userService.CurrentUser);
            request.SetArgument("type", type);
            if (specificIds != null)
            {
                request.SetArgument("ids", specificIds);
            }

            if (excludedIds != null)
            {
                request.SetArgument("excluded_ids", excludedIds);
            }

            var op = new AsyncPCubedOperation<bool>(request);

            request.SetCompleteCallback((r) => OnUserBlobsDeleted(r, op, onDeleteFinished));
            m_requestManager.SendRequest(request);
            return op;
        }

        void OnNewBlobRetrieved(Request r, AsyncPCubedOperation<BlobDescription> op, Action<BlobDescription> onNewBlobRetrieved)
        {
            BlobDescription result = null;
            if (r.IsSuccessful)
            {
                result = BlobDescription.CreateFromDataTree(r.ResponseData);
            }
            op.Complete(result);

            if (onNewBlobRetrieved != null)
            {
                onNewBlobRetrieved.Invoke(result);
            }
        }

        /// <summary>
        /// The result stays null on failure or when "blobs" is absent or not a list. A successful
        /// reply whose entries are all invalid yields an empty list instead. Entries that are not
        /// dictionaries or lack a field are dropped, so three entries with one missing "id" give a
        /// list of two.
        /// </summary>
        void OnUserBlobsRetrieved(Request r, AsyncPCubedOperation<List<BlobDescription>> op, Action<List<BlobDescription>> onUserBlobsRetrieved)
        {
            List<BlobDescription> result = null;
            IList<object> blobList = null;
            if (r.IsSuccessful && Helpers.TryGetTypedValue<IList<object>>(r.ResponseData, "blobs", out blobList))
            {
                result = new List<BlobDescription>();
                for (int i = 0; i < blobList.Count; ++i)
                {
                    var blobDesc = BlobDescription.CreateFromDataTree(blobList[i] as IDictionary<string,object>);
                    if (blobDesc != null)
                    {
                        result.Add(blobDesc);
                    }
                }
            }
            op.Complete(result);

            if (onUserBlobsRetrieved != null)
            {
                onUserBlobsRetrieved.Invoke(result);
            }
        }

        /// <summary>
        /// No response data is parsed; both the operation and the callback receive only whether the
        /// request succeeded.
        /// </summary>
        void OnUserBlobsDeleted(Request r, AsyncPCubedOperation<bool> op, Action<bool> onDeleteFinished)
        {
            op.Complete(r.IsSuccessful);

            if (onDeleteFinished != null)
            {
                onDeleteFinished.Invoke(r.IsSuccessful);
            }
        }
    }
}
