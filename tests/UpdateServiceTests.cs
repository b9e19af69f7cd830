/*
 * Serializes sample updates to a temporary data file and hosts UpdateService on it. It then
 * queries the service through UpdateServiceClient to check filtering, ordering and URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using PatchDownloader.Services;
using UpdateServiceStub;
using Xunit;

namespace QuadaRo.Tests
{
    public class UpdateServiceTests
    {
        /// <summary>
        /// Each update is available and of deployment type 9, matching the query below. Its URLs
        /// embed the version, so results can be told apart.
        /// </summary>
        private static UpdateInfo patch(string rtm, string version, bool isBad)
        {
            return new UpdateInfo
            {
                BaseBuild = rtm,
                DeploymentType = 9,
                Version = version,
                IsAvailable = true,
                IsBad = isBad,
                URL = "http://localhost/patches/" + version + ".msp",
                DescriptionURL = "http://localhost/notes/" + version + ".htm"
            };
        }

        [Fact]
        public void ClientGetsNewestGoodPatchForItsRtm()
        {
            string rtm = "10.0.1.4500";
            string dataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            using (FileStream stream = File.Create(dataFile))
            {
                new DataContractSerializer(typeof(List<UpdateInfo>)).WriteObject(stream, new List<UpdateInfo>
                {
                    patch(rtm, "10.0.1.4507", false),
                    patch(rtm, "10.0.1.4530", true),
                    patch(rtm, "10.0.1.4512", false),
                    patch("10.0.2.4600", "10.0.2.4601", false)
                });
            }

            // Start takes its address from the first configured client endpoint, so the
            // parameterless client reaches this host.
            using (ServiceHost host = UpdateService.Start(dataFile))
            using (UpdateServiceClient client = new UpdateServiceClient())
            {
                // With base build 10.0.1.4500, the 10.0.2 entry fails the base-build check and
                // 4530 is bad. 4512 and 4507 are newer than 4500 and come back newest first.
                List<UpdateInfo> updates = client.GetLatest(10, 9, "", rtm, rtm);

                Assert.Equal(new[] { "10.0.1.4512", "10.0.1.4507" }, updates.Select(u => u.Version));
                Assert.Equal("http://localhost/patches/10.0.1.4512.msp", updates[0].URL);
                Assert.Equal("http://localhost/notes/10.0.1.4512.htm", updates[0].DescriptionURL);
                // With 4512 as the current version, only 4530 is newer, and it is bad, so nothing
                // is returned.
                Assert.Empty(client.GetLatest(10, 9, "", rtm, "10.0.1.4512"));
            }
        }
    }
}
