/*
 * Stand-in for the MInfraIS2Core library: the two agent interfaces AgentBaseStatic calls.
 */
namespace MInfraIS2Core
{
    public interface IServiceHostBase
    {
        string GetSessionID();
    }

    public interface IAgentBase
    {
        void Cleanup();
    }
}
