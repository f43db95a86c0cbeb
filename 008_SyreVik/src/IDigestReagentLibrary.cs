/*
 * Loads and saves digest reagents as a whole set, with a Changed event listeners can subscribe to.
 */
using System;
using System.Collections.Generic;

namespace SyreVik
{
    public interface IDigestReagentLibrary
    {
        event EventHandler Changed;
        IEnumerable<DigestReagent> LoadDigestReagents() ;
        void SaveDigestReagents(IEnumerable<DigestReagent> reagents);
    }
}
