// Stand-in for the QuadaRo update web service, which can't be had here. It hosts IUpdateService
// of PatchDownloader's Service_References over basicHttpBinding at the address of PatchDownloader's
// App.config, and answers GetLatest from a data file of available updates (a list of UpdateInfo).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using PatchDownloader.Services;

namespace UpdateServiceStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdateService : IUpdateService
    {
        private readonly List<UpdateInfo> updates;

        public UpdateService(string dataFile)
        {
            using (FileStream stream = File.OpenRead(dataFile))
            {
                updates = (List<UpdateInfo>)new DataContractSerializer(typeof(List<UpdateInfo>)).ReadObject(stream);
            }
        }

        public List<UpdateInfo> GetLatest(int count, int deploymentType, string deploymentName, string baseBuild, string version)
        {
            // No version (PatchDownloader without an RTM gate): every update is newer.
            Version current = string.IsNullOrEmpty(version) ? new Version() : new Version(version);
            return updates
                .Where(u => u.DeploymentType == deploymentType && u.BaseBuild == baseBuild && u.IsAvailable && !u.IsBad)
                .Where(u => string.IsNullOrEmpty(deploymentName) || u.DeploymentName == deploymentName)
                .Where(u => new Version(u.Version) > current)
                .OrderByDescending(u => new Version(u.Version))
                .Take(count)
                .ToList();
        }

        public static ServiceHost Start(string dataFile)
        {
            ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            ServiceHost host = new ServiceHost(new UpdateService(dataFile));
            host.AddServiceEndpoint(typeof(IUpdateService), new BasicHttpBinding(), client.Endpoints[0].Address);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            using (ServiceHost host = Start(args[0]))
            {
                Console.WriteLine("Update service stand-in at {0}; Ctrl+C stops it.", host.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
