/*
 * Tests drive WiPryClarityCli end to end: each test builds an instance whose two events feed the
 * connects and sweeps collections, then waits on those collections from the test thread. Arrivals
 * are awaited for up to Timeout, while silence is asserted by a TryTake that must fail within
 * Quiet. Subscribed only attaches the handlers; Connected also starts communication and consumes
 * the one connect event, and Drain empties sweeps already queued before a silence check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;
using Band = TelriNia.WiPryClarityCli.WiPryClarityDataType;

// The wrapper's state is static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelriNia.Tests {

    public class WiPryClarityCliTests {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Silence is judged over this window, which spans three periods of the stub's 100 ms sweep
        /// timer.
        /// </summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        // Each connect event records whether IsConnected was already true inside the handler.
        private readonly BlockingCollection<bool> connects = new BlockingCollection<bool>();
        private readonly BlockingCollection<(List<float> Data, Band Band)> sweeps = new BlockingCollection<(List<float>, Band)>();

        private WiPryClarityCli Subscribed() {
            WiPryClarityCli cli = new WiPryClarityCli();
            // IsConnected is read inside the handler, so a test can require the connected state to
            // be set before the event is raised.
            cli.WiPryDidConnectedCallbackHandlerOut += () => connects.Add(cli.IsConnected());
            cli.WiPryDataReceivedCallbackHandlerOut += (data, band) => sweeps.Add((data, band));
            return cli;
        }

        private WiPryClarityCli Connected() {
            WiPryClarityCli cli = Subscribed();
            Assert.True(cli.DidStartCommunication());
            Assert.True(connects.TryTake(out _, Timeout));
            return cli;
        }

        private void Drain() {
            while (sweeps.TryTake(out _)) {
            }
        }

        [Fact]
        public void StartingCommunicationRaisesTheConnectEventOnce() {
            using WiPryClarityCli cli = Subscribed();
            Assert.False(cli.IsConnected());
            Assert.True(cli.DidStartCommunication());
            Assert.True(connects.TryTake(out bool connectedInsideHandler, Timeout));
            Assert.True(connectedInsideHandler);
            Assert.True(cli.IsConnected());
            Assert.True(cli.DidStartCommunication());
            Assert.False(connects.TryTake(out _, Quiet));
        }

        /// <summary>
        /// The expected counts are one reading per MHz: 2500−2400+1 = 101, 5895−5150+1 = 746,
        /// 7125−5925+1 = 1201, and dual band 101+746 = 847.
        /// </summary>
        [Theory]
        [InlineData(nameof(WiPryClarityCli.StartCollect2_4GHzData), Band.Band2_4GHz, 101)]
        [InlineData(nameof(WiPryClarityCli.StartCollect5GHzData), Band.Band5GHz, 746)]
        [InlineData(nameof(WiPryClarityCli.StartCollect6GHzData), Band.Band6GHz, 1201)]
        [InlineData(nameof(WiPryClarityCli.StartCollectDualBandData), Band.DualBand, 847)]
        public void CollectingDeliversSweepsOfTheChosenBand(string start, Band band, int readings) {
            using WiPryClarityCli cli = Connected();
            // The start method is looked up by the name passed in and invoked with no arguments.
            typeof(WiPryClarityCli).GetMethod(start)!.Invoke(cli, null);
            for (int i = 0; i < 2; i++) {
                Assert.True(sweeps.TryTake(out var sweep, Timeout));
                Assert.Equal(band, sweep.Band);
                Assert.Equal(readings, sweep.Data.Count);
                // The stub's readings fall within −95 ± 3 dBm, well inside this range.
                Assert.All(sweep.Data, reading => Assert.InRange(reading, -110f, -80f));
            }
        }

        [Fact]
        public void CollectingBeforeCommunicationStartsDeliversNothing() {
            using WiPryClarityCli cli = Subscribed();
            cli.StartCollect2_4GHzData();
            Assert.False(sweeps.TryTake(out _, Quiet));
        }

        [Fact]
        public void StoppingEndsTheSweeps() {
            using WiPryClarityCli cli = Subscribed();
            // Stopping before any collection has started reports false.
            Assert.False(cli.StopDataCollection());
            Assert.True(cli.DidStartCommunication());
            cli.StartCollect5GHzData();
            Assert.True(sweeps.TryTake(out _, Timeout));
            Assert.True(cli.StopDataCollection());
            // A sweep may have been queued before the stop took effect, so the queue is emptied
            // before checking that no further sweep comes.
            Drain();
            Assert.False(sweeps.TryTake(out _, Quiet));
        }

        [Fact]
        public void EndingCommunicationDisconnectsOnce() {
            using WiPryClarityCli cli = Connected();
            cli.StartCollect6GHzData();
            Assert.True(sweeps.TryTake(out _, Timeout));
            Assert.True(cli.EndCommunication());
            Assert.False(cli.IsConnected());
            // A second end finds communication already closed and reports false.
            Assert.False(cli.EndCommunication());
            Drain();
            cli.StartCollect2_4GHzData();
            Assert.False(sweeps.TryTake(out _, Quiet));
        }

        [Fact]
        public void DisposingReleasesTheAnalyser() {
            WiPryClarityCli cli = Connected();
            cli.Dispose();
            // After Dispose, the instance can no longer start communication.
            Assert.False(cli.DidStartCommunication());
        }

        [Fact]
        public void ConstructingAnotherInstanceReleasesTheEarlierAnalyser() {
            WiPryClarityCli first = Connected();
            first.StartCollect2_4GHzData();
            Assert.True(sweeps.TryTake(out _, Timeout));
            using WiPryClarityCli second = new WiPryClarityCli();
            Drain();
            Assert.False(sweeps.TryTake(out _, Quiet));
        }
    }
}
