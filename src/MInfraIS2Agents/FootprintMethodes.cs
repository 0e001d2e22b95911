/*
 * Stores footprints under an integer label and reads single values from them by agent priority.
 * Adding a label twice throws ArgumentException. Reading an unknown label gives null, or -1 for a
 * single value, and removing one does nothing.
 */
using System;
using System.Collections.Generic;

using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;

using Fendavel.MSystemHlp;

namespace MInfraIS2Agents
{
    public sealed class FootprintMethodes
    {

        Dictionary<int, Footprint> dictFootprint;

        public FootprintMethodes()
        {
            this.dictFootprint = new Dictionary<int, Footprint>();
        }

        public void AddCompleteFootprint(int label, Footprint fp)
        {
            try
            {
                this.dictFootprint.Add(label, fp);
            }
            catch (ArgumentException)
            {
                throw;
            }
        }


        public int GetSingleFootprint(int label, AgentPrio agentPrio)
        {
            int result = -1;

            Footprint fp = GetCompleteFootprint(label);

            if (fp != null)
            {
                // Priorities are 1-based: Prio 1 reads Values[0] and Prio 3 reads Values[2]. A
                // priority outside the stored values throws.
                result = fp.Values[agentPrio.Prio - 1];
            }

            return result;
        }



        public Footprint GetCompleteFootprint(int label)
        {
            Footprint result = null;

            try
            {
                result = dictFootprint[label];
            }
            catch (KeyNotFoundException)
            {
            }

            return result;
        }


        public void RemoveCompleteFootprint(int label)
        {
            this.dictFootprint.Remove(label);
        }
    }
}
