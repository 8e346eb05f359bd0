/*
 * Claims and creates rewards through requests sent as the current user of the UserService found at
 * Start, so Start must run before either request is made. Each public method returns an operation,
 * and its completion handler finishes that operation before invoking the optional callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = System.Object;

namespace MelriLor.PCubed.Services
{
    public class RewardService : OnlineService
    {
        /// <summary>
        /// Result of a claim: the parsed reward, which is null when the request fails, together
        /// with the request status so callers can tell failures apart.
        /// </summary>
        public class RewardClaimedData
        {
            public Reward Reward = null;
            public RequestStatus RequestStatus;
        }

        #region Members

        private UserService m_userService;
        #endregion

        public RewardService()
        {
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);
            m_userService = serviceManager.GetService<UserService>();
        }

        #region Public Methods
        public AsyncPCubedOperation<RewardClaimedData> ClaimReward(String guid, Action<RequestStatus, Reward> onRewardClaimed = null)
        {
            // The guid names the reward to claim, the same value CreateReward's operation yields.
            Request req = new Request("/reward/award", m_userService.CurrentUser);
            var op = new AsyncPCubedOperation<RewardClaimedData>(req);

            req.SetArgument("guid", guid);

            req.SetCompleteCallback((Request request) =>
            {
                OnRewardClaimed(request, op, onRewardClaimed);
            });
            m_requestManager.SendRequest(req);

            return(op);
        }

        public AsyncPCubedOperation<String> CreateReward(long userId, int amount, int rewardItemType, Object rewardData, Action<bool, String> onRewardCreated = null)
        {
            Request req = new Request("/reward/create", m_userService.CurrentUser);
            AsyncPCubedOperation<String> op = new AsyncPCubedOperation<String>(req);

            // Sent as one nested reward map; amount and rewardItemType go under amount and item,
            // the key names Reward.Item reads back.
            req.SetArgument("reward", new Dictionary<String, Object>
            {
                { "user", userId },
                { "amount", amount },
                { "item", rewardItemType },
                { "data", rewardData}
            });

            req.SetCompleteCallback((Request request) => 
            {
                OnRewardCreated(request, op, onRewardCreated);
            });
            m_requestManager.SendRequest(req);

            return (op);
        }

        #endregion

        #region Private Methods

        private void OnRewardClaimed(Request request, AsyncPCubedOperation<RewardClaimedData> op, Action<RequestStatus, Reward> onRewardClaimed)
        {
            // The whole response data is parsed as the reward, and a failed request gives null
            // without any parsing.
            Reward reward = request.IsSuccessful ? Reward.CreateFromDataTree(request.ResponseData) : null;

            // The operation is completed before the callback runs, and both receive the same
            // status and reward.
            op.Complete(new RewardClaimedData { Reward = reward, RequestStatus = request.Status });

            if (onRewardClaimed != null)
            { 
                onRewardClaimed(request.Status, reward);
            }
        }

        private void OnRewardCreated(Request request, AsyncPCubedOperation<String> op, Action<bool, String> onRewardCreated)
        {
            // Stays empty when the request fails, so the bool passed to the callback is what
            // distinguishes success.
            String guid = String.Empty;
            if (request.IsSuccessful)
            {
                request.ResponseData.TryGetTypedValue<String>("guid", out guid);
            }
            op.Complete(guid);
            if (onRewardCreated != null)
            {
                onRewardCreated(request.IsSuccessful, guid);
            }
        }

        #endregion
    }
}
