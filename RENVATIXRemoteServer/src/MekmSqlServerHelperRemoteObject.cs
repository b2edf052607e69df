using System;
using System.Collections.Generic;
using System.IO;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// The object that MekmSqlServerHelper publishes for .NET remoting as "MekmSqlServerHelper";
    /// each call gets a new one (SingleCall).
    /// </summary>
    public class MekmSqlServerHelperRemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// Files that a call opened for its client and that outlive the call.
        /// </summary>
        protected static readonly List<Stream> OpenFiles = new List<Stream>();

        /// <summary>
        /// Closes the files that calls left open; the service runs this on its timer.
        /// </summary>
        public static void CloseOpenFiles()
        {
            lock (OpenFiles)
            {
                foreach (Stream file in OpenFiles)
                {
                    file.Close();
                }
                OpenFiles.Clear();
            }
        }
    }

    /// <summary>
    /// Published as "MekmSqlServerHelper2".
    /// </summary>
    public class MekmSqlServerHelperRemoteObject2 : MekmSqlServerHelperRemoteObject
    {
    }
}
