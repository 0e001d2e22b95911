/*
 * Declares contracts only, with no behaviour. The generic protected interface extends the base one
 * so a caller can also fetch a callback of the contract type. ICallbackMgmt is the side that
 * stores that callback, and it accepts only IAgentBaseCallback types.
 */
using System;
using System.ServiceModel;
using System.Collections.Concurrent;

using Fendavel.MInfraIS2;

namespace MInfraIS2Agents
{
    public interface IAgentBaseMainProtected
    {
        bool SetState(AgentState newState);
        void SetLastError(int Error);
        StateChange GetState();
        AgentType GetAgentType();
        StateChange GetAlive(bool WithCallback);
        void SetCapabilities(CapabilitiesFlags i);
        void SetAbortTimeout(int iMillisec);
        int GetAbortTimeout();
        /// <summary>
        /// The success call takes the new priority, while the failure call takes none, so any
        /// priority change after a failure is left to the implementation.
        /// </summary>
        void SetPrioSuccess(AgentPrio newPrio);
        void SetPrioFailed();
        PrioChange GetPrio();

        AgentReturn CheckInit();
        AgentReturn CheckCleanup();
        AgentReturn CheckPause();
        AgentReturn CheckResume();
        AgentReturn CheckAbort();
        AgentReturn CheckStartXXX();

        String GetSessionID();
        String GetShortSessionID();
    }

    public interface IAgentBaseMainProtected<IContractCallback>: IAgentBaseMainProtected
    {
        IContractCallback GetCallbackInstance();
    }

    public interface ICallbackMgmt<IContractCallback> where IContractCallback: IAgentBaseCallback
    {
        void SetCallback(IContractCallback callback);
    }

}
