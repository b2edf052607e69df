using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Remoting has no call that takes back RegisterWellKnownServiceType. This one removes the
    /// registration and its server identity from the Mono runtime's tables, so that the same URI
    /// can be registered again.
    /// </summary>
    public static class RemotingConfigurationHelper
    {
        private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static;

        public static void UnregisterWellKnownServiceType(Type type, string objectUri)
        {
            Hashtable entries = (Hashtable)typeof(RemotingConfiguration).GetField("wellKnownServiceEntries", Internal).GetValue(null);
            lock (entries)
            {
                WellKnownServiceTypeEntry entry = entries[objectUri] as WellKnownServiceTypeEntry;
                if (entry == null || entry.ObjectType != type)
                {
                    return;
                }
                entries.Remove(objectUri);
            }
            object identity = typeof(RemotingServices).GetMethod("GetIdentityForUri", Internal).Invoke(null, new object[] { objectUri });
            if (identity != null)
            {
                typeof(RemotingServices).GetMethod("DisposeIdentity", Internal).Invoke(null, new object[] { identity });
            }
        }
    }
}
