/*
 * Hosts the WCF service while this Windows service runs. OnStart closes any open host, reads the
 * host name and port through MainMod.ReadConfigura, and builds a basic HTTP endpoint with its
 * limits raised to the maximum. It then sets per-call instancing with concurrent calls and opens
 * the host. OnStop closes the host.
 */
using System;
using System.ComponentModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ServiceProcess;
using System.ServiceModel;

namespace VerbaPadWinSrv
{
    public partial class VerbaPadWinService : ServiceBase
    {
        private ServiceHost host;

        public VerbaPadWinService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty or invalid host name or port makes the Uri constructor throw, so the service
        /// fails to start.
        /// </summary>
        protected override void OnStart(string[] args)
        {

            if (host != null)
            {
                if (host.State == CommunicationState.Opened)
                {
                    host.Close();
                }
            }
         
            string hostname = MainMod.ReadConfigura("HostName");
            string portnumber = MainMod.ReadConfigura("portnumber");
            Uri uri = new Uri(string.Format("http://{0}:{1}/VerbaPadService", hostname, portnumber));


            host = new ServiceHost(typeof(VerbaPadService.VerbaPadSrv), uri);
            host.Description.Namespace = "http://pt.jalridor.verba/verbapadservice";

            System.ServiceModel.Description.ServiceMetadataBehavior smb;
            smb = new System.ServiceModel.Description.ServiceMetadataBehavior();
            // Metadata is not published over HTTP GET at the base address.
            smb.HttpGetEnabled = false;

            host.Description.Behaviors.Add(smb);

            // Quotas and sizes are raised to their maximums and timeouts set to ten hours, so
            // large buffered messages and long calls are accepted.
            System.ServiceModel.BasicHttpBinding basicHttpBinding = new System.ServiceModel.BasicHttpBinding();
            System.Xml.XmlDictionaryReaderQuotas quota = new System.Xml.XmlDictionaryReaderQuotas();
            quota.MaxStringContentLength = int.MaxValue;
            quota.MaxArrayLength = int.MaxValue;
            quota.MaxBytesPerRead = int.MaxValue;
            quota.MaxDepth = int.MaxValue;
            quota.MaxNameTableCharCount = int.MaxValue;

            basicHttpBinding.ReaderQuotas = quota;

            basicHttpBinding.MaxBufferSize = int.MaxValue;
            basicHttpBinding.MaxReceivedMessageSize = int.MaxValue;
            basicHttpBinding.MaxBufferPoolSize = long.MaxValue;
            basicHttpBinding.SendTimeout = new TimeSpan(10, 0, 0); //10 hours  
            basicHttpBinding.ReceiveTimeout = new TimeSpan(10, 0, 0); //10 hours
            basicHttpBinding.TransferMode = TransferMode.Buffered;
            basicHttpBinding.Namespace = "http://pt.jalridor.verba/verbapadservice";

            host.AddServiceEndpoint(typeof(VerbaPadService.IVerbaPadService), basicHttpBinding, "");

            try
            {
                // The host adds a ServiceBehaviorAttribute for the service type to its
                // description; it must be changed here, before Open, to take effect, giving a new
                // instance per call, concurrent calls and exception details in faults.
                for (var iBehavior = 0; iBehavior < host.Description.Behaviors.Count; iBehavior++)
                {
                    if (host.Description.Behaviors[iBehavior].GetType() == typeof(System.ServiceModel.ServiceBehaviorAttribute))
                    {
                        ServiceBehaviorAttribute serviceBehaviorAttribute = (ServiceBehaviorAttribute)host.Description.Behaviors[iBehavior];
                        serviceBehaviorAttribute.ConcurrencyMode = ConcurrencyMode.Multiple;
                        serviceBehaviorAttribute.InstanceContextMode = InstanceContextMode.PerCall;
                        serviceBehaviorAttribute.IncludeExceptionDetailInFaults = true;
                        serviceBehaviorAttribute.Namespace = "http://pt.jalridor.verba/verbapadservice";
                    }
                }
            }
            catch (Exception ex)
            {
            }

            host.Open();
        }

        protected override void OnStop()
        {
            if (host != null && host.State == CommunicationState.Opened)
            {
                host.Close();
            }
        }
    }
}
