using System;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// An exception that one of the service's servers caught, with the server part and function
    /// where it happened.
    /// </summary>
    public class MekmServerExceptionEventArgs : EventArgs
    {
        public readonly string ServerPartFunction;
        public readonly Exception Ex;

        public MekmServerExceptionEventArgs(string ServerPartFunction, Exception Ex)
        {
            this.ServerPartFunction = ServerPartFunction;
            this.Ex = Ex;
        }
    }
}
