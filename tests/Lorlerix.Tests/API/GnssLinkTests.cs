/*
 * Checks that a GNSS device stub and a GNSS device proxy, joined by a loopback socket pair, keep
 * module information, watchdog status and control settings in step in both directions. One
 * hand-cycled timer drives everything: Link.Pair puts both socket ends on it, the stub's Cycle is
 * added, and the proxy is built with it. Link.Pump then cycles it until the awaited change shows
 * on the far side. A second test checks that a cloned geographic feature's coordinate is
 * independent of the original's.
 */
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    public class GnssLinkTests
    {
        // The receiver as the GNSS driver hands it to its stub: module information, watchdog and
        // control. A ControlProxy with no link stands in as the receiver's control settings.
        class Receiver : IGNSSDeviceController
        {
            public OemSixModuleInformation ModuleInfo = new OemSixModuleInformation();
            public WatchDogBase Dog = new WatchDogBase(true);
            public ControlProxy Settings = new ControlProxy { TelegramDevice = new TelegramDevice() };
            public IOemSixModuleInformation Module { get { return ModuleInfo; } }
            public IWatchDog WatchDog { get { return Dog; } }
            public IControl Control { get { return Settings; } }
            /// <summary>
            /// Explicit implementation, so the IControl and IControlViewer views of Control both
            /// return the same Settings object.
            /// </summary>
            IControlViewer IGNSSDevice.Control { get { return Settings; } }
            /// <summary>
            /// Null, because this test checks no position or observation across the link.
            /// </summary>
            public IPosition Position { get { return null; } }
            public IObservation Observation { get { return null; } }
        }

        [Fact]
        public void ControlAndModuleInformationCrossTheLink()
        {
            var timer = new IXMETRA.Timer();
            // ends[0] is the server socket and ends[1] the client; Pair has already pumped until
            // both are open.
            var ends = Link.Pair(timer);

            var receiver = new Receiver();
            receiver.ModuleInfo.Model = "M1";
            receiver.ModuleInfo.ValidModels = new List<string> { "M1", "M2" };
            receiver.Dog.SetStatusCodes(new[] { "Good", "Warning" });
            ((IControl)receiver.Settings).ConstellationChannel.Value = 3;

            // Device side, as the GNSS driver serves it.
            var stub = new GNSSDeviceStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, GNSS = receiver };
            // Without this cycle the stub would never read or answer telegrams, and every Pump
            // below would time out.
            timer.AddCycle(stub.Cycle);

            // Client side, as the remote GNSS application connects.
            var proxy = new GNSSDeviceProxy(timer) { TelegramDevice = new TelegramDevice { Device = ends[1] } };
            try
            {
                // Waits for IsInit as well as the model, so the asserts that follow read values
                // that arrived over the link rather than defaults.
                Assert.True(Link.Pump(timer, () => proxy.Module.Model == "M1" && ((ControlProxy)proxy.Control).IsInit));
                Assert.Equal(new[] { "M1", "M2" }, proxy.Module.ValidModels);
                // The channel value is unsigned, hence 3u.
                Assert.Equal(3u, proxy.Control.ConstellationChannel.Value);

                // Receiver to client: a new constellation channel, valid model list and watchdog status.
                ((IControl)receiver.Settings).ConstellationChannel.Value = 7;
                receiver.ModuleInfo.ValidModels = new List<string> { "M3" };
                receiver.Dog.SetStatus(5);
                // All three changes are awaited in one condition, because the order in which they
                // arrive is not assumed.
                Assert.True(Link.Pump(timer, () => proxy.Control.ConstellationChannel.Value == 7
                    && proxy.Module.ValidModels.Count == 1 && proxy.Module.ValidModels[0] == "M3"
                    && proxy.WatchDog.Status == 5));
                Assert.Equal(WatchDogLink.Connected, proxy.WatchDog.Link);

                // Client to receiver: a setting changed through the proxy.
                proxy.Control.ConstellationChannel.Value = 9;
                // Both settings are changed before a single pump, so the check needs both of them
                // to reach the receiver.
                proxy.Control.SNRMask.Value = 35;
                Assert.True(Link.Pump(timer, () => receiver.Settings.ConstellationChannel.Value == 9
                    && receiver.Settings.SNRMask.Value == 35));
            }
            finally
            {
                // Closed even when an assert fails, so the next test does not find the sockets
                // still open.
                foreach (var end in ends) end.Close();
            }
        }

        [Fact]
        public void ClonedGeogFeatureKeepsItsOwnCoordinate()
        {
            var original = new WGS84GeogFeature();
            original.SetGeog(new Geog(new Latitude(new Angle(new Degree(52))), new Longitude(new Angle(new Degree(4))), 10));
            var clone = (GeogFeature)original.Clone();

            // Only the clone is changed; the asserts below expect the original to keep 52°
            // latitude and 10 m height.
            clone.SetGeog(new Geog(new Latitude(new Angle(new Degree(-33))), new Longitude(new Angle(new Degree(151))), 50));
            Assert.Equal(52, original.Geog.Latitude.AsDegree.Value, 6);
            Assert.Equal(10, original.Geog.Height, 6);
            Assert.Equal(-33, clone.Geog.Latitude.AsDegree.Value, 6);
        }
    }
}
