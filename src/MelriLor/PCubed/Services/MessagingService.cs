/*
 * Holds the inbox messages fetched from the "inbox" v1.1 endpoints, split into app, user and
 * alliance lists plus one combined list. It also sends mark-read and user-message requests. Start
 * must run first, because every request reads the current user from the user service. A successful
 * refresh clears all four lists, refills each recipient list from its response key and appends it
 * to the combined list. Each request completes its operation with the success flag before the
 * optional callback runs.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services.Deprecated.V1;

namespace MelriLor.PCubed.Services
{
    public class MessagingService : OnlineService, IMessageMarkReadService
    {
        private UserService m_userService;

        /// <summary>
        /// Combined list, refilled in app, user, alliance order. All four getters return these live
        /// lists, so callers see each refresh and any changes callers make reach the service.
        /// </summary>
        private List<Message> m_messages = new List<Message>();
        private List<Message> m_appMessages = new List<Message>();
        private List<Message> m_userMessages = new List<Message>();
        private List<Message> m_allianceMessages = new List<Message>();

        public MessagingService ()
        {
        }

        protected override string ServiceURLName {
            get 
            {
                return "inbox";
            }
        }

        protected override string ServiceVersionString {
            get 
            { 
                return "v1.1";
            }
        }

        public List<Message> AllMessages
        {
            get 
            {
                return m_messages;
            }
        }

        public List<Message> AppMessages
        {
            get 
            {
                return m_appMessages;
            }
        }

        public List<Message> AllianceMessages
        {
            get 
            { 
                return m_allianceMessages;
            }
        }

        public List<Message> UserMessages
        {
            get 
            { 
                return m_userMessages;
            }
        }

        public override void Start (IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start (requestManager, serviceManager);

            m_userService = serviceManager.GetService<UserService>();
        }

        public AsyncPCubedOperation<bool> RefreshMessages(Action<bool> messageDataReceived=null)
        {
            Request request = new Request(GetServiceURL("get"), m_userService.CurrentUser);
            var op = new AsyncPCubedOperation<bool>(request);

            request.SetCompleteCallback((req)=>{ OnMessagesRefreshed(req, op, messageDataReceived); });
            m_requestManager.SendRequest(request);

            return op;
        }

        /// <summary>
        /// Returns null without a request when the recipient type is None. User messages use the
        /// user endpoint, and every other type, including App, uses the alliance endpoint. The ID
        /// and type passed back to the callback are the ones captured when the request was made.
        /// </summary>
        public AsyncPCubedOperation<bool> MarkMessageRead(Message message, System.Action<bool,int,MelriLor.PCubed.Services.Message.MessageRecipientType> messageMarkedRead=null)
        {
            if (message.RecipientType == Message.MessageRecipientType.None)
                return null;

            string serviceUrl = message.RecipientType == Message.MessageRecipientType.User ? // users
                                GetServiceURL("set_read/user") : // users
                                GetServiceURL("set_read/alliance"); // alliance


            Request request = new Request(serviceUrl, m_userService.CurrentUser);
            var op = new AsyncPCubedOperation<bool>(request);

            request.SetArgument("id", message.TypedMessageID);
            request.SetCompleteCallback((req)=>{ OnMessageMarkedRead(req, message.TypedMessageID, message.RecipientType, op, messageMarkedRead); });
            m_requestManager.SendRequest(request);

            return op;
        }

        public AsyncPCubedOperation<bool> SendUserMessage(long destinationUserId, IDictionary<string,object> content, int messageType, int expiryDays, Action<bool,long> messageSentCallback = null)
        {
            // Converts days to minutes at 1440 per day, so 3 days becomes 4320 minutes. No push
            // notification is sent.
            return SendUserMessageWithPush(destinationUserId, content, messageType, expiryDays * 1440, null, null, null, messageSentCallback);
        }

        public AsyncPCubedOperation<bool> SendUserMessageWithPush(long destinationUserId, IDictionary<string,object> content, int messageType, int expiryMinutes, string pushTitle = null, string pushMessage = null, string pushDeeplink = null, Action<bool,long> messageSentCallback = null)
        {
            Request request = new Request(GetServiceURL("/send_message/user"), m_userService.CurrentUser);
            AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(request);

            request.SetCompleteCallback((req)=>{ OnMessageSent(req, destinationUserId, op, messageSentCallback); });
            request.SetArgument("content", content);
            request.SetArgument("type", messageType);
            request.SetArgument("user_id", destinationUserId);
            request.SetArgument("expiry_mins", expiryMinutes);

            // A push notification is attached only when both title and message are non-empty. The
            // deeplink is added only when it is non-empty too.
            if (!String.IsNullOrEmpty(pushTitle) && !String.IsNullOrEmpty(pushMessage))
            {
                Dictionary<string, object> pushData = new Dictionary<string, object>()
                {
                    { "title", pushTitle },
                    { "message", pushMessage }
                };

                if (!String.IsNullOrEmpty(pushDeeplink))
                    pushData["deeplink"] = pushDeeplink;

                request.SetArgument("push_notification", pushData);
            }


            m_requestManager.SendRequest(request);

            return op;
        }

        private void OnMessagesRefreshed(Request req, AsyncPCubedOperation<bool> op, Action<bool> messageDataReceived)
        {
            // A failed refresh leaves the previous lists untouched but still completes with false.
            if (req.IsSuccessful)
            {
                m_messages.Clear();
                m_appMessages.Clear();
                m_userMessages.Clear();
                m_allianceMessages.Clear();

                IList<object> messagesNode;

                // decode app messages
                if (req.ResponseData.TryGetTypedValue<IList<object>>("app", out messagesNode))
                {
                    ProcessMessageList(messagesNode, Message.MessageRecipientType.App, m_appMessages);
                }
                // user messages
                if (req.ResponseData.TryGetTypedValue<IList<object>>("user", out messagesNode))
                {
                    // Only user messages get the current user's ID as recipient. App and alliance
                    // messages use the default 0.
                    ProcessMessageList(messagesNode, Message.MessageRecipientType.User, m_userMessages, m_userService.CurrentUser.PCubedID);
                }
                // alliance messages
                if (req.ResponseData.TryGetTypedValue<IList<object>>("alliance", out messagesNode))
                {
                    ProcessMessageList(messagesNode, Message.MessageRecipientType.Alliance, m_allianceMessages);
                }
            }

            op.Complete(req.IsSuccessful);

            if (messageDataReceived != null)
                messageDataReceived(req.IsSuccessful);

        }

        /// <summary>
        /// Entries that are not dictionaries are passed on as null. Any entry for which no message
        /// is created is skipped, and the filled list is then appended to the combined list.
        /// </summary>
        private void ProcessMessageList(IList<object> messagesNode, Message.MessageRecipientType recipientType, List<Message> listToPopulate, long recipientId=0)
        {
            for (int i = 0; i < messagesNode.Count; ++i)
            {
                IDictionary<string,object> messageNode = messagesNode[i] as IDictionary<string,object>;

                Message message = Message.CreateFromDataTree(this, messageNode, recipientType, recipientId);
                if (message != null)
                    listToPopulate.Add(message);
            }

            // all messages in same list, save duplicating for now
            m_messages.AddRange(listToPopulate);
        }

        /// <summary>
        /// Completes with the request's success flag, then reports the captured message ID and
        /// recipient type to the callback.
        /// </summary>
        private void OnMessageMarkedRead(Request request, int messageId, Message.MessageRecipientType recipientType,  AsyncPCubedOperation<bool> op, System.Action<bool,int,MelriLor.PCubed.Services.Message.MessageRecipientType> messageMarkedRead)
        {
            op.Complete(request.IsSuccessful);

            if (messageMarkedRead != null)
                messageMarkedRead(request.IsSuccessful, messageId, recipientType);

        }

        /// <summary>
        /// Returns the destination user ID so that a shared callback can tell which send finished.
        /// </summary>
        private void OnMessageSent(Request req, long userId,  AsyncPCubedOperation<bool> op, Action<bool,long> messageSentCallback)
        {
            op.Complete(req.IsSuccessful);

            if (messageSentCallback != null)
                messageSentCallback(req.IsSuccessful, userId);

        }
    }
}
