/*
 * Holds one parsed message and lets it be marked read through an IMessageMarkReadService. Two
 * factories build it from a response data tree. Both require "guid" and "type" and return null
 * without them, and both fill optional fields with fallback values. The first factory infers the
 * recipient type from "msg_id" and reads "read". The second takes the recipient type and ID from
 * the caller, always starts unread, and reads "id" and "event_id". MarkMessageRead sets IsRead
 * locally before handing the message to the service.
 */
using System.Collections.Generic;
using MelriLor.PCubed.Services.Deprecated.V1;

namespace MelriLor.PCubed.Services
{
    public class Message
    {
        /// <summary>
        /// Assigned only by the factories; a Message made with the public constructor has no
        /// service.
        /// </summary>
        IMessageMarkReadService m_messagingService;

        public Message()
        {
            
        }

        /// <summary>
        /// The recipient type is inferred from msg_id: any value up to 0, including the missing-key
        /// fallback -1, gives App, and a positive value gives User. For example, msg_id 7 yields
        /// User with TypedMessageID 7. EventID and RecipientID stay 0.
        /// </summary>
        public static Message CreateFromDataTree(IMessageMarkReadService messagingService, IDictionary<string, object> dataTree)
        {
            string guid;
            long type;

            // "type" is read as a long and then cast to int.
            if (!Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid) ||
                !Helpers.TryGetTypedValue<long>(dataTree, "type", out type))
            {
                return null;
            }

            long expires;
            bool read;
            int msgId;
            IDictionary<string, object> data;

            PayloadDescription payloadDescription = null;

            // The fallbacks are expires 0, read false and msg_id -1, while data stays null when
            // absent.
            Helpers.TryGetTypedValue<long>(dataTree, "expires", 0, out expires);
            Helpers.TryGetTypedValue<bool>(dataTree, "read", false, out read);
            Helpers.TryGetTypedValue<int>(dataTree, "msg_id", -1, out msgId);
            Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "data", out data);

            IDictionary<string, object> payload;
            // The payload is optional; without it, PayloadDescription stays null.
            if (Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "payload", out payload))
            {
                payloadDescription = PayloadDescription.CreateFromDataTree(payload);
            }

            return new Message()
            {
                m_messagingService = messagingService,
                GUID = guid,
                Type = (int)type,
                ExpiryTime = expires,
                PayloadDescription = payloadDescription,
                Data = data,
                IsRead = read,
                TypedMessageID = msgId,
                RecipientType = msgId <= 0 ? MessageRecipientType.App : MessageRecipientType.User
            };
        }

        public string GUID { get; private set; }

        [System.Obsolete("User Message ID is obsolete, use the more generic 'TypedMessageID' instead")]
        public int UserMessageID { get { return TypedMessageID; } }

        [System.Obsolete("IsUserMessage is obsolete - use recipient type instead")]
        public bool IsUserMessage { get { return RecipientType == MessageRecipientType.User; } }

        public int TypedMessageID { get; private set; }
        public int Type { get; private set; }
        public long ExpiryTime { get; private set; }
        public PayloadDescription PayloadDescription { get; private set; }
        public IDictionary<string, object> Data { get; private set; }
        public bool IsRead { get; private set; }
        public MessageRecipientType RecipientType { get; private set; }
        public int EventID { get; private set; }
        /// <summary>
        /// Only a positive EventID counts, so messages from the first factory are never linked to
        /// an event.
        /// </summary>
        public bool LinkedToEvent { get { return EventID > 0; } }
        public long RecipientID { get; private set; }

        public enum MessageRecipientType
        {
            App,
            User,
            Alliance,
            None
        }

        /// <summary>
        /// IsRead always starts false because no "read" field is read here. For Alliance,
        /// recipientId is an out argument, so the caller's value is always replaced, either by
        /// "alliance_id" or by the fallback 0.
        /// </summary>
        public static Message CreateFromDataTree(IMessageMarkReadService messagingService, IDictionary<string, object> dataTree, MessageRecipientType recipientType, long recipientId = 0)
        {
            string guid;
            long type;

            if (!Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid) ||
                !Helpers.TryGetTypedValue<long>(dataTree, "type", out type))
            {
                return null;
            }

            long expires;
            int id;
            IDictionary<string, object> data;
            int eventId;

            PayloadDescription payloadDescription = null;

            Helpers.TryGetTypedValue<long>(dataTree, "expires", 0, out expires);
            // This overload reads "id", not "msg_id", with a fallback of -1. A missing "event_id"
            // gives 0, which leaves LinkedToEvent false.
            Helpers.TryGetTypedValue<int>(dataTree, "id", -1, out id);
            Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "data", out data);
            Helpers.TryGetTypedValue<int>(dataTree, "event_id", 0, out eventId);

            IDictionary<string, object> payload;
            if (Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "payload", out payload))
            {
                payloadDescription = PayloadDescription.CreateFromDataTree(payload);
            }

            if (recipientType == MessageRecipientType.Alliance)
                Helpers.TryGetTypedValue<long>(dataTree, "alliance_id", 0, out recipientId);

            return new Message()
            {
                m_messagingService = messagingService,
                GUID = guid,
                Type = (int)type,
                ExpiryTime = expires,
                PayloadDescription = payloadDescription,
                Data = data,
                IsRead = false,
                TypedMessageID = id,
                RecipientType = recipientType,
                RecipientID = recipientId,
                EventID = eventId
            }; 
        }


        /// <summary>
        /// Adapts the two-argument callback by dropping the recipient type that the newer overload
        /// supplies.
        /// </summary>
        [System.Obsolete("Message ID is unique per type, so instead use the version which provides an ID and type. This call will wrap the delegate with one which is the new signature")]
        public AsyncPCubedOperation<bool> MarkMessageRead(System.Action<bool, int> messageMarkedRead)
        {
            return MarkMessageRead((success, messageId, recipientType) => messageMarkedRead(success, messageId));
        }

        /// <summary>
        /// IsRead is set before the service call, so it stays true whatever the service later
        /// reports. The message passes itself so the service can use its ID and recipient type.
        /// </summary>
        public AsyncPCubedOperation<bool> MarkMessageRead( System.Action<bool, int, MessageRecipientType> messageMarkedRead = null)
        {
            IsRead = true;
            return m_messagingService.MarkMessageRead(this, messageMarkedRead);
        }

        override public string ToString()
        {
            return string.Format("[Message: GUID={0}, TypedMessageID={1}, RecipientType={2}, Type={3}, ExpiryTime={4}, PayloadDescription={5}, IsRead={6}, RecipientID={7}]", GUID, TypedMessageID, RecipientType, Type, ExpiryTime, this.PayloadDescription, IsRead, RecipientID);
        }
    }
}
