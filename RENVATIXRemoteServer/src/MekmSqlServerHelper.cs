using System;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Hosts two .NET Remoting types as SingleCall over a TCP channel, so each call gets a new
    /// object.
    /// </summary>
    public class MekmSqlServerHelper
    {

        private TcpChannel chnl = null;
        public MekmSqlServerHelper(int Port)
        {
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            provider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

            IDictionary properties = new System.Collections.Hashtable();
            properties["port"] = Port;
            chnl = new TcpChannel(properties, null, provider);

            // When the network becomes available again, Reset registers both types anew.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            ChannelServices.RegisterChannel(chnl, true);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject), "MekmSqlServerHelper", WellKnownObjectMode.SingleCall);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2", WellKnownObjectMode.SingleCall);
        }
        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                Reset();
            }
        }

        /// <summary>
        /// Unregisters and registers each type under the same URI. A failure is logged, not thrown.
        /// </summary>
        public void Reset()
        {
            MekmEventLogger.Logger.WriteLn("Network attached: ReRegister Remoting Object");
            // Network attached --> Need to Reregister remoting Object.
            try
            {
                RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject), "MekmSqlServerHelper");
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject), "MekmSqlServerHelper", WellKnownObjectMode.SingleCall);


                RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2");
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2", WellKnownObjectMode.SingleCall);
            }
            catch (Exception ex)
            {
                MekmEventLogger.Logger.WriteEx(ex);
            }
        }
        /// <summary>
        /// Call only once: afterwards chnl is null. The channel is unregistered before it stops
        /// listening.
        /// </summary>
        public void Close()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            }
            catch { }

            RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject), "MekmSqlServerHelper");
            RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2");
            
            ChannelServices.UnregisterChannel(chnl);
            chnl.StopListening(null);
            chnl = null;
        }
    }
}
