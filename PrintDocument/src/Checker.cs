/*
 * Holds a list of strings that can each be read out once: Put loads them as Exclusion entries, and
 * GetExclusion returns an entry's text the first time it is asked for and an empty string after
 * that, while Remaining counts entries not yet read.
 */
using System;
using System.Collections.Generic;

namespace PrintDocument
{
    class Exclusion
    {
        public string name;
        public int read;
        public Exclusion(string value)
        {
            this.name = value;
            this.read = 0;
        }
        /// <summary>
        /// Reading has a side effect: the first call sets read to 1, so any later call returns an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            if (this.read > 0)
            {
                return string.Empty;
            }
            else
            {
                this.read = 1;
                return this.name;
            }
        }
    }

    class ExclusionControl
    {
        List<Exclusion> exclusions;
        public ExclusionControl()
        {
            exclusions = null;
        }
        /// <summary>
        /// Put must run before Count or Remaining, since the list starts null.
        /// </summary>
        protected int Count
        {
            get
            {
                return exclusions.Count;
            }
        }
        public int Remaining
        {
            get
            {
                return exclusions.FindAll(p => p.read == 0).Count;
            }
        }
        /// <summary>
        /// Any earlier list is replaced, so every entry starts unread again.
        /// </summary>
        public void Put(params String[] values)
        {
            if (exclusions != null)
            {
                exclusions = null;
                GC.Collect();
            }
            exclusions = new List<Exclusion>();
            foreach (string exclusion in values)
            {
                exclusions.Add(new Exclusion(exclusion));
            }
        }
        void ExclusionsClear()
        {
            exclusions = null;
            GC.Collect();
        }
        public String GetExclusion(int i)
        {
            // With two entries, i = 2 fails the i <= 1 check and yields an empty string, as does
            // any call once every entry has been read.
            if (i <= Count - 1)
            {
                if(Remaining > 0)
                {
                    return exclusions[i].ToString();
                }
            }
            return string.Empty;
        }
    }
}
