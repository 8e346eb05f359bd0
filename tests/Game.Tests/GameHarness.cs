using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game as the Player starts it: a fresh engine, the server stand-in on a free port (or no
    /// server at all), the Loader scene built by the Player's own scene code, frames run until the
    /// loader reports GameReady.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly PCubedServer.Server Server;
        public readonly string DataPath;
        readonly string m_serverUrl;

        /// <param name="withServer">false: the server address answers nothing.</param>
        public GameHarness(bool withServer = true, string seedJson = null)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            if (withServer)
            {
                Server = new PCubedServer.Server();
                if (seedJson != null)
                {
                    Server.AddSeed(seedJson);
                }
                Server.Start(0);
            }
            m_serverUrl = withServer ? Server.Url : "http://127.0.0.1:9";
            Start();
        }

        /// <summary>
        /// Starts the game (again, on the same data folder) and runs it until GameReady and the start's login has ended
        /// (a sign-in tapped while it runs is dropped).
        /// </summary>
        public void Start()
        {
            Player.Reset();
            Application.persistentDataPath = DataPath;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            GamePlayer.Scenes.BuildLoader(m_serverUrl);
            Assert.True(Player.RunUntil(() => GameLoader.Instance != null && GameLoader.Instance.LoadPhase == GameLoader.GameLoadPhase.GameReady, 20), "the game did not get ready");
            Assert.True(Player.RunUntil(() => typeof(TIRPCubedManager).GetField("m_currentMachine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TIRPCubedManager.Instance) == null, 10), "the login did not end");
        }

        public static ClickerGameController Game { get { return ClickerGameController.Instance; } }

        /// <summary>
        /// Runs frames until the game controller has loaded the save (at most 5 s).
        /// </summary>
        public static void Ready() => Assert.True(Player.RunUntil(() => Game.GoodToGo, 5));

        public void Dispose()
        {
            Player.Reset();
            if (Server != null)
            {
                Server.Dispose();
            }
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
