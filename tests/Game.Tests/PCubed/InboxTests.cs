/*
 * Checks the current messaging service and its deprecated V1 form against the harness, and tests
 * Message parsing. The seed holds one app-wide message linked to event 1. SendToNewUser creates a
 * receiver, sends from a second anonymous user, then logs the receiver back in, so that the inbox
 * being read is the receiver's. Each service test refreshes the inbox, checks the parsed messages,
 * marks them read and refreshes again.
 */
using System.Collections.Generic;
using System.Linq;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using Xunit;
using Recipient = MelriLor.PCubed.Services.Message.MessageRecipientType;
using V1 = MelriLor.PCubed.Services.Deprecated.V1;

namespace Game.Tests.PCubed
{
    public class InboxTests
    {
        /// <summary>
        /// One app message with typed id 4 and type 1, linked to event 1.
        /// </summary>
        const string Seed = "{\"messages\":[{\"id\":4,\"type\":1,\"data\":{\"title\":\"Hi\"},\"event_id\":1}]}";

        static Dictionary<string, object> D(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// The receiver is logged in first only to get its id. The second login becomes the sender,
        /// and the last login restores the receiver's session so the receiver's inbox is read.
        /// </summary>
        static User SendToNewUser(PCubedHarness h, System.Func<long, AsyncPCubedOperation<bool>> send)
        {
            var receiver = h.LoginAnonymous();
            h.LoginAnonymous();
            Assert.True(h.Wait(send(receiver.PCubedID)));
            Assert.True(h.Wait(h.Service<UserService>().Login(null, "guid", receiver.PrimaryAuthService.Token)).Success);
            return receiver;
        }

        [Fact]
        public void InboxListsMarksReadAndSendsWithPush()
        {
            using (var h = new PCubedHarness(Seed))
            {
                var inbox = h.Service<MessagingService>();
                var receiver = SendToNewUser(h, to =>
                {
                    // As the checks below show, 3 is the message type and 2 the expiry in days.
                    // The push message has type 2 and an expiry of 60 minutes.
                    Assert.True(h.Wait(inbox.SendUserMessage(to, D("gift", 6L), 3, 2)));
                    return inbox.SendUserMessageWithPush(to, D("gift", 5L), 2, 60, "Hi", "A gift", "game://gift");
                });
                Assert.True(h.Wait(inbox.RefreshMessages()));
                var app = inbox.AppMessages.Single();
                // The two sent messages differ only by type, so type is used to pick each one out.
                var user = inbox.UserMessages.Single(m => m.Type == 2);
                var days = inbox.UserMessages.Single(m => m.Type == 3);
                Assert.Equal((4, 1, "Hi"), (app.TypedMessageID, app.EventID, app.Data["title"]));
                Assert.Equal((2, 5L, receiver.PCubedID), (user.Type, user.Data["gift"], user.RecipientID));
                // A message sent for 2 days expires in 2 days, one with push for 60 minutes in an hour.
                long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The lower bound allows up to a minute between sending the message and this
                // check.
                Assert.InRange(days.ExpiryTime - now, 2 * 86400 - 60, 2 * 86400);
                Assert.InRange(user.ExpiryTime - now, 3600 - 60, 3600);

                Assert.True(h.Wait(app.MarkMessageRead()));
                Assert.True(h.Wait(user.MarkMessageRead()));
                Assert.True(h.Wait(days.MarkMessageRead()));
                Assert.True(h.Wait(inbox.RefreshMessages()));
                // Messages marked read are no longer listed by the next refresh.
                Assert.Empty(inbox.AllMessages);
            }
        }

        [Fact]
        public void InboxV1RefreshesMarksReadAndSends()
        {
            using (var h = new PCubedHarness(Seed))
            {
                var inbox = h.Service<V1.MessagingService>();
                // Same argument order as the current service: type 2 with a one-day expiry.
                SendToNewUser(h, to => inbox.SendUserMessage(to, D("gift", 5L), 2, 1));
                Assert.True(h.Wait(inbox.RefreshMessages()));
                var app = inbox.Messages.Single(m => m.RecipientType == Recipient.App);
                var user = inbox.Messages.Single(m => m.RecipientType == Recipient.User);
                Assert.Equal((5L, false), (user.Data["gift"], user.IsRead));
                Assert.Null(inbox.MarkMessageRead(app));   // only user messages are marked here

                Assert.True(h.Wait(user.MarkMessageRead()));
                Assert.True(h.Wait(inbox.RefreshMessages()));
                // In V1, unlike the current service, a read message stays listed with IsRead set.
                Assert.True(inbox.Messages.Single(m => m.RecipientType == Recipient.User).IsRead);
            }
        }

        [Fact]
        public void MessageParsesBothFormsAndRejectsBadData()
        {
            var full = D("guid", "g", "type", 3L, "expires", 99L, "read", true, "msg_id", 7L, "id", 8L, "event_id", 2L, "alliance_id", 55L);
            // Without a recipient type, the presence of msg_id sets TypedMessageID and makes the
            // recipient User. Without msg_id the result is -1 and App.
            var v1 = Message.CreateFromDataTree(null, full);
            Assert.Equal((3, 99L, true, 7, Recipient.User), (v1.Type, v1.ExpiryTime, v1.IsRead, v1.TypedMessageID, v1.RecipientType));
            var appWide = Message.CreateFromDataTree(null, D("guid", "g", "type", 3L));
            Assert.Equal((-1, Recipient.App), (appWide.TypedMessageID, appWide.RecipientType));

            // With a recipient type given, TypedMessageID comes from "id" and RecipientID from
            // alliance_id (55), not from the 9 passed in. IsRead is false even though "read" is
            // true.
            var alliance = Message.CreateFromDataTree(null, full, Recipient.Alliance, 9);
            Assert.Equal((8, 2, 55L, false), (alliance.TypedMessageID, alliance.EventID, alliance.RecipientID, alliance.IsRead));
            // With no alliance_id, RecipientID falls back to the 9 passed in. Without event_id the
            // message is not linked to an event.
            var user = Message.CreateFromDataTree(null, D("guid", "g", "type", 3L), Recipient.User, 9);
            Assert.Equal((-1, false, 9L), (user.TypedMessageID, user.LinkedToEvent, user.RecipientID));

            // A missing type, a missing GUID, or a type given as a string makes both parse forms
            // return null.
            foreach (var bad in new[] { D("type", 3L), D("guid", "g"), D("guid", "g", "type", "3") })
            {
                Assert.Null(Message.CreateFromDataTree(null, bad));
                Assert.Null(Message.CreateFromDataTree(null, bad, Recipient.App));
            }
        }
    }
}
