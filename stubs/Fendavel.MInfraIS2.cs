/*
 * Stand-in for the Fendavel.MInfraIS2 library: only the agent types and members the agents call.
 */
namespace Fendavel.MInfraIS2
{
    public enum AgentType { Scan, Management }

    public enum AgentState { NONE, RECENT, ACTIVE, PAUSED, ABORTING }

    public enum AgentReturn { SUCCESS, ERROR_FAIL_AGENT_EXCEPTION }

    [System.Flags]
    public enum CapabilitiesFlags { None = 0 }

    public class AgentPrio
    {
        public int Prio;

        public AgentPrio(int prio)
        {
            this.Prio = prio;
        }
    }

    public class StateChange
    {
        public AgentState actState;
    }

    public class PrioChange
    {
    }

    public interface IAgentBaseCallback
    {
    }

    public delegate void GenericEventHandler<T>(T e);
}
