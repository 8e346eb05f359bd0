/*
 * Runs a graph of ServerTask steps one at a time. Each task moves itself from Active to Success or
 * Failure, either inside Start or later from a callback or its Update. The machine's Update then
 * finishes that task and starts its OnSuccess or OnFailure link. Tasks share data through
 * MachineMetaData: Finish writes results that the next task's Start reads, and the machine always
 * runs a task's Finish before its successor's Start. When a finished task has no link for its
 * outcome, TaskResult is set and onFinished is invoked. Begin starts the first task added, so
 * tasks are added beforehand.
 */
namespace MelriLor.PCubed.Tasks
{
    using System;
    using System.Collections.Generic;
    using MelriLor.PCubed;

    public abstract class ServerTask
    {
        public enum State
        {
            Inactive,
            Active,
            Success,
            Failure
        }

        protected State m_currentState;

        protected ServerTask()
        {
        }

        /// <summary>
        /// Next task after success; null makes a success end the machine with Result.Success.
        /// </summary>
        public ServerTask OnSuccess { get; set; }

        public ServerTask OnFailure { get; set; }

        public State CurrentState { get { return m_currentState; } protected set { m_currentState = value; } }

        /// <summary>
        /// Subclasses call this first and may then set Success or Failure immediately; the machine
        /// only acts on that at its next Update.
        /// </summary>
        public virtual void Start(ServerTaskMachine machine)
        {
            m_currentState = State.Active;
        }

        public virtual void Update(ServerTaskMachine machine)
        {
        }

        /// <summary>
        /// Subclasses override this to copy their results into MachineMetaData or
        /// RelevantRequestStatus after calling it.
        /// </summary>
        public virtual void Finish(ServerTaskMachine machine)
        {
            m_currentState = State.Inactive;
        }
    }

    public class ServerTaskMachine
    {
        public enum Result
        {
            Success,
            Failure,
            Undetermined
        }

        /// <summary>
        /// Stays Undetermined until a task finishes with no link for its outcome; the runner uses
        /// that change to drop the machine.
        /// </summary>
        public Result TaskResult { get; private set; }

        public Dictionary<string, object> MachineMetaData { get; private set; }

        /// <summary>
        /// Tasks set this in Finish so a later task, such as a token-failure check, can branch on
        /// the last request outcome.
        /// </summary>
        public RequestStatus RelevantRequestStatus { get; set; }

        /// <summary>
        /// The first task passed to either Add method; Begin starts here.
        /// </summary>
        private ServerTask m_firstTask;

        private ServerTask m_currentTask = null;

        private Action<ServerTaskMachine> m_onFinished = null;

        private List<ServerTask> m_allTasks = new List<ServerTask>();

        public ServerTaskMachine()
        {
        }

        /// <summary>
        /// Resets TaskResult and replaces MachineMetaData, with a null argument giving an empty
        /// dictionary. The first task is started before the machine is registered, so one that
        /// finishes inside Start is handled on the first Update. With systemRun false, the caller
        /// must call Update itself.
        /// </summary>
        public void Begin(Action<ServerTaskMachine> onFinished, Dictionary<string, object> machineMetaData, bool systemRun=true)
        {
            m_onFinished = onFinished;
            this.TaskResult = Result.Undetermined;
            this.MachineMetaData = machineMetaData == null ? new Dictionary<string, object>() : machineMetaData;

            m_firstTask.Start(this);
            m_currentTask = m_firstTask;

            if (systemRun)
            {
                ServerTaskMachineRunner.Instance.RunTaskMachine(this);
            }
        }

        public void AddServerTask(ServerTask task)
        {
            if (m_firstTask == null)
            {
                m_firstTask = task;
            }
            m_allTasks.Add(task);
        }

        public void AddServerTasks(params ServerTask[] tasks)
        {
            if (m_firstTask == null && tasks.Length > 0)
            {
                m_firstTask = tasks[0];
            }
            m_allTasks.AddRange(tasks);
        }

        /// <summary>
        /// Adds the tasks and chains only their success links. For [A, B, C], A.OnSuccess is B and
        /// B.OnSuccess is C. Failure links are left as they were, so unless linked otherwise, a
        /// failure anywhere ends the machine with Result.Failure.
        /// </summary>
        public void AddLinearSuccessServerTasks(params ServerTask[] tasks)
        {
            this.AddServerTasks(tasks);
            for (int i = 0; i < tasks.Length - 1; i++)
            {
                tasks[i].OnSuccess = tasks[i + 1];
            }
        }

        /// <summary>
        /// Sets both links at once; either may be null to end the machine on that outcome. The
        /// tasks are not registered by this call; only the Add methods do that.
        /// </summary>
        public void LinkServerTask(ServerTask source, ServerTask success, ServerTask failure)
        {
            source.OnSuccess = success;
            source.OnFailure = failure;
        }

        /// <summary>
        /// Advances at most one transition per call. Update runs only on an Active task; then a
        /// task in Success or Failure is finished and its successor started. Example: if A succeeds
        /// with OnSuccess B, A.Finish runs, B.Start runs and B becomes current. If B later fails
        /// with no OnFailure, TaskResult becomes Failure, the current task is cleared and
        /// onFinished runs. Later calls do nothing.
        /// </summary>
        public void Update()
        {
            if (m_currentTask != null)
            {
                ServerTask successor = null;

                if (m_currentTask.CurrentState == ServerTask.State.Active)
                {
                    m_currentTask.Update(this);
                }

                if (m_currentTask.CurrentState == ServerTask.State.Failure || m_currentTask.CurrentState == ServerTask.State.Success)
                {
                    successor = m_currentTask.CurrentState == ServerTask.State.Failure ? m_currentTask.OnFailure : m_currentTask.OnSuccess;

                    if (successor == null)
                    {
                        // TaskResult is set only when the chain ends, so a failure routed through
                        // OnFailure does not mark the machine failed.
                        this.TaskResult = m_currentTask.CurrentState == ServerTask.State.Failure ? Result.Failure : Result.Success;
                    }
                    m_currentTask.Finish(this);
                    m_currentTask = null;
                }

                if (successor != null)
                {
                    m_currentTask = successor;
                    m_currentTask.Start(this);
                }

                // onFinished runs once, because the current task is now null and later calls skip
                // the whole block.
                if (m_currentTask == null && m_onFinished != null)
                {
                    m_onFinished(this);
                }
            }
        }
    }
}
