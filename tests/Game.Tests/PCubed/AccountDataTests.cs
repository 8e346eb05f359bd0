/*
 * Checks the reward, blob and Cognito parts of the account services, using a PCubedHarness that
 * logs users in, hands out services and waits on their operations. The service tests run whole
 * flows. A reward is created and then claimed twice. A user logs in to Cognito, then blobs are
 * created, listed by type and deleted. The parsing tests build data trees with D and check that
 * each CreateFromDataTree keeps fields of the right type, and gives null or defaults where a field
 * is missing or has the wrong type.
 */
using System.Collections.Generic;
using System.Linq;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using Xunit;
using Cognito = MelriLor.PCubed.Services.AWSServicesService.CognitoAuthDetails;

namespace Game.Tests.PCubed
{
    public class AccountDataTests
    {
        /// <summary>
        /// Builds a dictionary from alternating key and value arguments, so D("a", 1L, "b", "x")
        /// gives {a: 1, b: "x"}. Keys must be strings. A repeated key keeps its last value, and an
        /// odd count throws because the last key has no value.
        /// </summary>
        static Dictionary<string, object> D(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        [Fact]
        public void ARewardMadeForAUserIsClaimedOnceByItsGuid()
        {
            using (var h = new PCubedHarness())
            {
                var user = h.LoginAnonymous();
                var rewards = h.Service<RewardService>();
                // The arguments map to the item as asserted below: 250 becomes Quantity, 2 becomes
                // Type and "gems" becomes Data.
                string guid = h.Wait(rewards.CreateReward(user.PCubedID, 250, 2, "gems"));
                Assert.False(string.IsNullOrEmpty(guid));

                var claimed = h.Wait(rewards.ClaimReward(guid));
                Assert.Equal(guid, claimed.Reward.GUID);
                var item = Assert.Single(claimed.Reward.Items);
                Assert.Equal((2L, 250L, "gems"), (item.Type, item.Quantity, item.Data));

                // A second claim with the same GUID finds nothing, so a reward can be claimed only
                // once.
                var again = h.Wait(rewards.ClaimReward(guid));
                Assert.Null(again.Reward);
                Assert.Equal(Error.NotFound, again.RequestStatus.PCubedError);
                // For a user id the server does not know, CreateReward completes with an empty
                // string, not null.
                Assert.Equal(string.Empty, h.Wait(rewards.CreateReward(user.PCubedID + 999, 1, 1, null)));
            }
        }

        [Fact]
        public void CognitoLoginThenBlobsAreMadeListedByTypeAndDeleted()
        {
            using (var h = new PCubedHarness())
            {
                var aws = h.Service<AWSServicesService>();
                var blobs = h.Service<BlobService>();
                // With no logged-in user, both calls return null instead of an operation.
                Assert.Null(aws.LoginToCognito());
                Assert.Null(blobs.GetBlobs("save"));
                h.LoginAnonymous();
                var cognito = h.Wait(aws.LoginToCognito());
                Assert.NotNull(cognito);

                var a = h.Wait(blobs.GetNewBlob("save", cognito));
                var b = h.Wait(blobs.GetNewBlob("save", cognito));
                var c = h.Wait(blobs.GetNewBlob("save", cognito));
                var photo = h.Wait(blobs.GetNewBlob("photo", cognito));
                // A blob path starts with the Cognito identity and the blob type.
                Assert.StartsWith(cognito.IdentityID + "/save/", a.Path);
                // Waits for a listing and keeps only the IDs, in the order the server returns
                // them. A null type lists blobs of every type.
                System.Func<string, IEnumerable<int>> ids = type => h.Wait(blobs.GetBlobs(type)).Select(x => x.ID);
                Assert.Equal(new[] { a.ID, b.ID, c.ID }, ids("save"));

                Assert.True(h.Wait(blobs.DeleteBlobs("save", new List<int> { a.ID }, null)));
                Assert.Equal(new[] { b.ID, c.ID }, ids("save"));
                // After this call b is gone while c remains, so the third argument names save
                // blobs to keep. The photo blob has another type and is untouched.
                Assert.True(h.Wait(blobs.DeleteBlobs("save", null, new List<int> { c.ID })));
                Assert.Equal(new[] { c.ID, photo.ID }, ids(null));

                // Credentials that are not this user's get no blob.
                var other = Cognito.CreateFromDataTree(D("aws_creds", D("IdentityId", "someone-else", "Token", "t"), "aws_role_arn", "arn"));
                // These details parse, because all three fields are strings of the right shape, so
                // it is the server that refuses an identity that is not the logged-in user's.
                Assert.Null(h.Wait(blobs.GetNewBlob("save", other)));
            }
        }

        [Fact]
        public void RewardParsesItemsRanksAndGuidAndSkipsWhatDoesNotFit()
        {
            // The "junk" entry is not a dictionary and is skipped. D("amount", "10") is kept with
            // defaults, because its string amount is not read as a number, which gives two items.
            var r = Reward.CreateFromDataTree(D("guid", "g-1", "lb_min_rank", 1L, "lb_max_rank", 3L, "lb_partition", 2L,
                "items", new List<object> { D("type", 4L, "amount", 10L, "data", "x"), "junk", D("amount", "10") }));
            Assert.Equal(("g-1", 1, 3, 2), (r.GUID, r.MinRank.Value, r.MaxRank.Value, r.Partition.Value));
            Assert.Equal(2, r.Items.Count);
            Assert.Equal((4L, 10L, "x"), (r.Items[0].Type, r.Items[0].Quantity, r.Items[0].Data));
            Assert.Equal((0L, 0L, (string)null), (r.Items[1].Type, r.Items[1].Quantity, r.Items[1].Data));

            // Each field fails on its own. The GUID is not a string, "1" is a string rather than a
            // number, 5000000000 does not fit in an int, and there is no partition. Items that are
            // not a list give an empty list, not null.
            var bad = Reward.CreateFromDataTree(D("guid", 7L, "lb_min_rank", "1", "lb_max_rank", 5000000000L, "items", "none"));
            Assert.Equal((null, null, null, null, 0), (bad.GUID, bad.MinRank, bad.MaxRank, bad.Partition, bad.Items.Count));
            Assert.Null(Reward.CreateFromDataTree(null));
        }

        [Fact]
        public void BlobDescriptionNeedsATextPathAndAWholeId()
        {
            var blob = BlobDescription.CreateFromDataTree(D("path", "id-1/save/7", "id", 7L));
            Assert.Equal(("id-1/save/7", 7), (blob.Path, blob.ID));

            Assert.Null(BlobDescription.CreateFromDataTree(null));
            Assert.Null(BlobDescription.CreateFromDataTree(D("id", 7L)));
            Assert.Null(BlobDescription.CreateFromDataTree(D("path", 5L, "id", 7L)));
            Assert.Null(BlobDescription.CreateFromDataTree(D("path", "p", "id", "7")));
            // 5000000000 is above int range, so the whole description is rejected rather than
            // truncated.
            Assert.Null(BlobDescription.CreateFromDataTree(D("path", "p", "id", 5000000000L)));
        }

        [Fact]
        public void CognitoAuthDetailsNeedIdentityTokenAndRole()
        {
            // Wraps the credentials and role in the aws_creds and aws_role_arn shape the parser
            // expects.
            System.Func<object, object, Cognito> parse = (creds, arn) => Cognito.CreateFromDataTree(D("aws_creds", creds, "aws_role_arn", arn));
            var details = parse(D("IdentityId", "id-1", "Token", "tok"), "arn:role");
            Assert.Equal(("id-1", "tok", "arn:role"), (details.IdentityID, details.Token, details.RoleARN));

            Assert.Null(parse(D("IdentityId", "id-1", "Token", "tok"), null));
            // Credentials that are not a dictionary are rejected.
            Assert.Null(parse("creds", "arn:role"));
            Assert.Null(parse(D("IdentityId", "id-1", "Token", 5L), "arn:role"));
            Assert.Null(parse(D("Token", "tok"), "arn:role"));
        }
    }
}
