/*
 * A Unity component that drives registered task machines: each frame its Update steps every
 * machine once, then removes those whose TaskResult is no longer Undetermined. Instance reuses an
 * existing runner or creates one on a new GameObject, and keeps it across scene loads.
 */
namespace MelriLor.PCubed.Tasks
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class ServerTaskMachineRunner : MonoBehaviour
    {
        private static ServerTaskMachineRunner s_instance = null;

        public static ServerTaskMachineRunner Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = GameObject.FindObjectOfType<ServerTaskMachineRunner>();
                    if (s_instance == null)
                    {
                        GameObject go = new GameObject("Server Task Machine Runner");
                        s_instance = go.AddComponent<ServerTaskMachineRunner>();
                    }
                    DontDestroyOnLoad(s_instance.gameObject);
                }
                return s_instance;
            }
        }

        private List<ServerTaskMachine> m_machines = new List<ServerTaskMachine>();

        /// <summary>
        /// Matches finished machines. It is held in a static field, so RemoveAll reuses one
        /// delegate every frame.
        /// </summary>
        private static Predicate<ServerTaskMachine> s_isDonePred = stm => stm.TaskResult != ServerTaskMachine.Result.Undetermined;

        public void RunTaskMachine(ServerTaskMachine machine)
        {
            m_machines.Add(machine);
        }

        public void Update()
        {
            bool needToRemoveMachines = false;
            for (int i = 0; i < m_machines.Count; i++)
            {
                m_machines[i].Update();
                // Finished machines are only flagged here and removed after the loop, so indices
                // stay valid while stepping.
                needToRemoveMachines |= m_machines[i].TaskResult != ServerTaskMachine.Result.Undetermined;
            }

            if (needToRemoveMachines)
            {
                m_machines.RemoveAll(s_isDonePred);
            }
        }
    }
}
