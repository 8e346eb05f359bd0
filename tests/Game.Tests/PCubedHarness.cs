using System;
using System.IO;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A fresh engine, the server stand-in on a free port with its state file in the data folder, and a
    /// PCubedManager connected to it as the game joins it; frames run with the engine's loop.
    /// </summary>
    public sealed class PCubedHarness : IDisposable
    {
        public PCubedServer.Server Server { get; private set; }
        public PCubedManager Manager { get; private set; }
        public readonly string DataPath;
        readonly string m_seedJson;

        public PCubedHarness(string seedJson = null)
        {
            Player.Reset();
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            m_seedJson = seedJson;
            StartServer(0);
            Connect();
        }

        void StartServer(int port)
        {
            Server = new PCubedServer.Server(null, Path.Combine(DataPath, "server-state.json"));
            if (m_seedJson != null)
            {
                Server.AddSeed(m_seedJson);
            }
            Server.Start(port);
        }

        /// <summary>
        /// Stops the server and starts a new one on the same port, seed and state file.
        /// </summary>
        public void RestartServer()
        {
            Server.Dispose();
            StartServer(Server.Port);
        }

        /// <summary>
        /// Connects a new manager, as at a start of the game; call Restart first for a second start.
        /// </summary>
        public void Connect()
        {
            Manager = new GameObject("PCubed").AddComponent<PCubedManager>();
            Manager.Connect(new ConnectionConfig { ServerURL = Server.Url, AppKey = "test-app" });
            Assert.True(Player.RunUntil(() => Manager.IsReady, 5));
        }

        /// <summary>
        /// Quits and starts again on the same disc: the saved player prefs stay.
        /// </summary>
        public void Restart()
        {
            PlayerPrefs.Save();
            Player.Reset();
            Application.persistentDataPath = DataPath;
            Connect();
        }

        public T Service<T>() where T : OnlineService
        {
            return Manager.GetService<T>();
        }

        public T Wait<T>(AsyncPCubedOperation<T> op)
        {
            Assert.True(Player.RunUntil(() => op.IsComplete, 10), "operation did not complete");
            return op.Result;
        }

        /// <summary>
        /// A new anonymous user, logged in.
        /// </summary>
        public User LoginAnonymous()
        {
            var users = Service<UserService>();
            var created = Wait(users.CreateAnonymousUser(null));
            Assert.True(created.Success);
            var login = Wait(users.Login(null, "guid", created.User.PrimaryAuthService.Token));
            Assert.True(login.Success);
            return login.User;
        }

        public void Dispose()
        {
            Server.Dispose();
            Player.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
