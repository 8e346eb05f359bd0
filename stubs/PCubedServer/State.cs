// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). The state file: what the requests build, kept over a restart as a real server keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PCubedServer
{
    sealed class State
    {
        public List<UserRec> Users;
        public Dictionary<string, long> Sessions;
        public List<MessageRec> UserMessages;
        public List<(int id, long owner, string type, string path)> Blobs;
        public Dictionary<string, Dictionary<long, (long score, string meta, long seq)>> Scores;   // by board name
        public List<RewardRec> Rewards;
        public long NextUserId, ScoreSeq;
        public int NextUserMessageId, NextBlobId;
    }

    /// <summary>Reads the free-form values (user states, message data, rewards) as JSON trees.</summary>
    sealed class TreeConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            using (var doc = JsonDocument.ParseValue(ref reader)) return Server.Tree(doc.RootElement);
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }

    public sealed partial class Server
    {
        static readonly JsonSerializerOptions s_state = new JsonSerializerOptions
            { IncludeFields = true, IgnoreReadOnlyProperties = true, Converters = { new TreeConverter() } };
        readonly string m_statePath;

        void LoadState()
        {
            if (!File.Exists(m_statePath)) return;
            var s = JsonSerializer.Deserialize<State>(File.ReadAllText(m_statePath), s_state);
            foreach (var u in s.Users) m_users[u.Id] = u;
            foreach (var kv in s.Sessions) m_sessions[kv.Key] = kv.Value;
            m_userMessages.AddRange(s.UserMessages);
            m_blobs.AddRange(s.Blobs);
            foreach (var kv in s.Scores) BoardNamed(kv.Key).Best = kv.Value;
            foreach (var r in s.Rewards) m_rewards[r.Guid] = r;
            (m_nextUserId, m_scoreSeq, m_nextUserMessageId, m_nextBlobId) = (s.NextUserId, s.ScoreSeq, s.NextUserMessageId, s.NextBlobId);
        }

        /// <summary>
        /// Writes the whole state; called under the lock after each request that was answered. The file is replaced
        /// whole, so a server started on it meanwhile (a restart while the old one ends a request) never reads it half written.
        /// </summary>
        void SaveState()
        {
            if (m_statePath == null) return;
            string written = m_statePath + "." + Guid.NewGuid().ToString("N");
            File.WriteAllText(written, JsonSerializer.Serialize(new State
            {
                Users = m_users.Values.ToList(), Sessions = m_sessions, UserMessages = m_userMessages, Blobs = m_blobs,
                Scores = m_boards.Values.ToDictionary(b => b.Name, b => b.Best), Rewards = m_rewards.Values.ToList(),
                NextUserId = m_nextUserId, ScoreSeq = m_scoreSeq, NextUserMessageId = m_nextUserMessageId, NextBlobId = m_nextBlobId
            }, s_state));
            File.Move(written, m_statePath, true);
        }
    }
}
