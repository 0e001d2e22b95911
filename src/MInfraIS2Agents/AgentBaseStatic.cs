/*
 * Holds process-wide static registries for agents. Session IDs are grouped by AgentType and by
 * management Type, and callback lists are keyed first by callback interface type and then by the
 * registering agent object. The Add and Remove methods lock mAgentTypeDict for both ID
 * dictionaries and return list counts. The callback methods lock mCallbackDict. CleanupAgent calls
 * Cleanup on an agent and swallows WCF communication failures, and GetStatistics traces every
 * registered session ID.
 */
#define DEBUG_OUT
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Fendavel.MInfraIS2;
using Fendavel.MSystemHlp;
using MInfraIS2Core;

namespace MInfraIS2Agents
{
  public static class AgentBaseStatic
  {
    /// <summary>
    /// List.Add does not check for duplicates, so registering the same session twice stores its ID
    /// twice.
    /// </summary>
    private static Dictionary<AgentType, List<string>> mAgentTypeDict = new Dictionary<AgentType, List<string>>();
    /// <summary>
    /// Guarded by the lock on mAgentTypeDict, not by its own lock.
    /// </summary>
    private static Dictionary<Type, List<string>> mMgmtTypeDict = new Dictionary<Type, List<string>>();
    /// <summary>
    /// Each CallbackEntry holds a List&lt;T&gt; typed as object; the generic methods cast it back
    /// using the same type argument that was used as the key.
    /// </summary>
    private static Dictionary<Type, Dictionary<object, CallbackEntry>> mCallbackDict = new Dictionary<Type, Dictionary<object, CallbackEntry>>();

    /// <summary>
    /// Creates the list on first use and returns the count after adding, so the second agent of a
    /// type returns 2.
    /// </summary>
    public static int AddAgent2Type(AgentType AgentType, IServiceHostBase agent)
    {
      int count = 0;
      lock (AgentBaseStatic.mAgentTypeDict)
      {
        List<string> sessionIDs;
        AgentBaseStatic.mAgentTypeDict.TryGetValue(AgentType, out sessionIDs);
        if (sessionIDs == null)
        {
          sessionIDs = new List<string>();
          AgentBaseStatic.mAgentTypeDict.Add(AgentType, sessionIDs);
        }
        sessionIDs.Add(agent.GetSessionID());
        count = sessionIDs.Count;
      }
      return count;
    }

    /// <summary>
    /// Returns the count before removal: a list of 2 returns 2 and keeps 1. Returns 0 for an
    /// unknown type. Remove drops only the first matching ID, and empty lists stay in the
    /// dictionary.
    /// </summary>
    public static int RemoveAgent2Type(AgentType AgentType, IServiceHostBase agent)
    {
      int count = 0;
      lock (AgentBaseStatic.mAgentTypeDict)
      {
        List<string> sessionIDs;
        if (AgentBaseStatic.mAgentTypeDict.TryGetValue(AgentType, out sessionIDs))
        {
          count = sessionIDs.Count;
          sessionIDs.Remove(agent.GetSessionID());
        }
      }
      return count;
    }

    /// <summary>
    /// Works like AddAgent2Type, but locks mAgentTypeDict, so both ID registries share one lock.
    /// </summary>
    public static int AddMgmt2Type(Type Type, IServiceHostBase agent)
    {
      int count = 0;
      lock (AgentBaseStatic.mAgentTypeDict)
      {
        List<string> sessionIDs;
        AgentBaseStatic.mMgmtTypeDict.TryGetValue(Type, out sessionIDs);
        if (sessionIDs == null)
        {
          sessionIDs = new List<string>();
          AgentBaseStatic.mMgmtTypeDict.Add(Type, sessionIDs);
        }
        sessionIDs.Add(agent.GetSessionID());
        count = sessionIDs.Count;
      }
      return count;
    }

    public static int RemoveMgmt2Type(Type Type, IServiceHostBase agent)
    {
      int count = 0;
      lock (AgentBaseStatic.mAgentTypeDict)
      {
        List<string> sessionIDs;
        if (AgentBaseStatic.mMgmtTypeDict.TryGetValue(Type, out sessionIDs))
        {
          count = sessionIDs.Count;
          sessionIDs.Remove(agent.GetSessionID());
        }
      }
      return count;
    }

    /// <summary>
    /// The type argument is the outer key. Every branch returns the callback that was passed in. A
    /// callback already registered for the same agent (by List.Contains equality) is not added
    /// again.
    /// </summary>
    public static IContractCallback SetContractCallback<IContractCallback>(
      IContractCallback callback,
      object callingAgent)
    {
      Type key = typeof (IContractCallback);
      lock (AgentBaseStatic.mCallbackDict)
      {
        Dictionary<object, CallbackEntry> dictionary;
        if (AgentBaseStatic.mCallbackDict.ContainsKey(key))
        {
          dictionary = AgentBaseStatic.mCallbackDict[key];
          if (dictionary.ContainsKey(callingAgent))
          {
            CallbackEntry entry = dictionary[callingAgent];
            // This cast succeeds only because every entry under typeof(IContractCallback) was
            // created with a List<IContractCallback>.
            List<IContractCallback> callbacks = (List<IContractCallback>) entry.Callbacks;
            if (!callbacks.Contains(callback))
              callbacks.Add(callback);
          }
          else
          {
            List<IContractCallback> contractCallbackList = new List<IContractCallback>();
            CallbackEntry entry = new CallbackEntry(contractCallbackList, callingAgent);
            contractCallbackList.Add(callback);
            dictionary.Add(callingAgent, entry);
          }
        }
        else
        {
          List<IContractCallback> contractCallbackList = new List<IContractCallback>();
          CallbackEntry entry = new CallbackEntry(contractCallbackList, callingAgent);
          contractCallbackList.Add(callback);
          dictionary = new Dictionary<object, CallbackEntry>();
          dictionary.Add(callingAgent, entry);
          AgentBaseStatic.mCallbackDict.Add(key, dictionary);
        }
      }
      return callback;
    }

    /// <summary>
    /// Empties the agent's list and removes its entry; the type key stays even when no agents
    /// remain under it.
    /// </summary>
    public static void ClearCallbacks<IContractCallback>(object callingAgent)
    {
      Type key = typeof (IContractCallback);
      lock (AgentBaseStatic.mCallbackDict)
      {
        if (AgentBaseStatic.mCallbackDict.ContainsKey(key))
        {
          Dictionary<object, CallbackEntry> dictionary = AgentBaseStatic.mCallbackDict[key];
          if (dictionary.ContainsKey(callingAgent))
          {
            CallbackEntry entry = dictionary[callingAgent];
            List<IContractCallback> callbacks = (List<IContractCallback>) entry.Callbacks;
            callbacks.Clear();
            dictionary.Remove(callingAgent);
            entry.Callbacks = null;
          }
        }
      }
    }

    /// <summary>
    /// Returns null when no callback of this type was ever registered, an empty list when the type
    /// exists but this agent has none, and otherwise a copy the caller can iterate.
    /// </summary>
    public static List<IContractCallback> GetMyCallbacks<IContractCallback>(object callingAgent)
    {
      List<IContractCallback> contractCallbackList = null;
      lock (AgentBaseStatic.mCallbackDict)
      {
        if (AgentBaseStatic.mCallbackDict.ContainsKey(typeof (IContractCallback)))
        {
          contractCallbackList = new List<IContractCallback>();
          Dictionary<object, CallbackEntry> dictionary = AgentBaseStatic.mCallbackDict[typeof (IContractCallback)];
          if (dictionary.ContainsKey(callingAgent))
          {
            List<IContractCallback> callbacks = (List<IContractCallback>) dictionary[callingAgent].Callbacks;
            foreach (IContractCallback contractCallback in callbacks)
              contractCallbackList.Add(contractCallback);
          }
        }
      }
      return contractCallbackList;
    }

    /// <summary>
    /// Flattens the lists of all agents into a new list; a callback registered by two agents
    /// appears twice. Returns null for an unknown type.
    /// </summary>
    public static List<IContractCallback> GetAllCallbacks<IContractCallback>()
    {
      List<IContractCallback> contractCallbackList = null;
      lock (AgentBaseStatic.mCallbackDict)
      {
        if (AgentBaseStatic.mCallbackDict.ContainsKey(typeof (IContractCallback)))
        {
          contractCallbackList = new List<IContractCallback>();
          foreach (CallbackEntry entry in AgentBaseStatic.mCallbackDict[typeof (IContractCallback)].Values)
          {
            List<IContractCallback> callbacks = (List<IContractCallback>) entry.Callbacks;
            foreach (IContractCallback contractCallback in callbacks)
              contractCallbackList.Add(contractCallback);
          }
        }
      }
      return contractCallbackList;
    }

    /// <summary>
    /// Returns false only when iBase is a communication object that is not Opened, and then Cleanup
    /// is not called. Otherwise it returns true, also for null and when Cleanup threw one of the
    /// caught exceptions. The derived WCF exceptions must be caught before CommunicationException;
    /// other exception types propagate.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public static bool CleanupAgent(IAgentBase iBase)
    {
      if (iBase != null)
      {
        if (iBase is ICommunicationObject communicationObject && communicationObject.State != CommunicationState.Opened)
          return false;
        try
        {
          iBase.Cleanup();
        }
        catch (FaultException ex)
        {
          AgentBaseStatic.WriteLine("Execption: " + ex.ToString());
        }
        catch (CommunicationObjectFaultedException ex)
        {
          AgentBaseStatic.WriteLine("Execption: " + ex.ToString());
        }
        catch (CommunicationObjectAbortedException ex)
        {
          AgentBaseStatic.WriteLine("Execption: " + ex.ToString());
        }
        catch (ChannelTerminatedException ex)
        {
          AgentBaseStatic.WriteLine("Execption: " + ex.ToString());
        }
        catch (CommunicationException ex)
        {
          AgentBaseStatic.WriteLine("Execption: " + ex.ToString());
        }
      }
      return true;
    }

    /// <summary>
    /// Compiled in only where DEBUG_OUT is defined, and prefixes every line with "SCA: ".
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_OUT")]
    private static void WriteLine(string str)
    {
      MTraceBase.Trace("SCA: " + str);
    }

    /// <summary>
    /// Traces both dictionary sizes, then one line per session ID. Types are numbered from 1, and
    /// IDs within each type are numbered from 1. With two agent types holding 2 and 1 IDs, the
    /// lines read No: 1…1, No: 1…2, No: 2…1.
    /// </summary>
    public static void GetStatistics()
    {
      lock (AgentBaseStatic.mAgentTypeDict)
      {
        AgentBaseStatic.WriteLine("\nAgentTypes (" + AgentBaseStatic.mAgentTypeDict.Count.ToString() + ")\nMgmtTypes  (" + AgentBaseStatic.mMgmtTypeDict.Count.ToString() + ")");
        int typeNo = 0;
        foreach (KeyValuePair<AgentType, List<string>> keyValuePair in AgentBaseStatic.mAgentTypeDict)
        {
          ++typeNo;
          int idNo = 0;
          foreach (string sessionID in keyValuePair.Value)
          {
            ++idNo;
            AgentBaseStatic.WriteLine("No: " + typeNo.ToString() + " \tSessionID (" + keyValuePair.Key.ToString() + ")-> No in Type: " + idNo.ToString() + "\t" + sessionID);
          }
        }
        int mgmtTypeNo = 0;
        foreach (KeyValuePair<Type, List<string>> keyValuePair in AgentBaseStatic.mMgmtTypeDict)
        {
          ++mgmtTypeNo;
          int idNo = 0;
          foreach (string sessionID in keyValuePair.Value)
          {
            ++idNo;
            AgentBaseStatic.WriteLine("No: " + mgmtTypeNo.ToString() + " \tSessionID (" + keyValuePair.Key.ToString() + ")-> No in Type: " + idNo.ToString() + "\t" + sessionID);
          }
        }
      }
    }

    /// <summary>
    /// Callbacks is typed as object so that a single dictionary can hold lists of every callback
    /// interface type.
    /// </summary>
    private struct CallbackEntry
    {
      public object Callbacks;
      public object Agent;

      public CallbackEntry(object callbacks, object agent)
      {
        this.Callbacks = callbacks;
        this.Agent = agent;
      }
    }
  }
}
