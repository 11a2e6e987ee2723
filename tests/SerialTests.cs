/*
 * Tests UTFocus against a controller on a serial line whose port names come from FOCUS_PORT and
 * FOCUS_SILENT_PORT. Each command is checked through the reply lines the device passes to
 * OnResponse. The tests cover connecting and disconnecting, version and home, Z moves, the
 * autofocus sequence, a camera command, and the timeout on a line that never answers.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace DRAVALIN.Device.Tests
{
    // Through the controller stand-in's line: run under stubs/with-controller.sh
    public class SerialTests
    {
        [Fact]
        public void ConnectOpensAndDisConnectClosesTheLine()
        {
            using (Host pHost = Host.Connected())
            {
                Assert.True(pHost.Device.IsOpen);
                pHost.Device.DisConnect();
                Assert.False(pHost.Device.IsOpen);
            }

            using (Host pHost = new Host(Host.Settings("/dev/no-such-port")))
            {
                pHost.Device.Initiate();
                bool bConnected = true;
                // A port that can't be opened is expected to make Connect return false and log a
                // warning rather than throw.
                Assert.Contains("[WARNING]", Host.CaptureLog(() => bConnected = pHost.Device.Connect()));
                Assert.False(bConnected);
            }
        }

        [Fact]
        public void GetVersionSetsVersion()
        {
            using (Host pHost = Host.Connected())
            {
                pHost.Device.GetVersion();
                Assert.Contains("AFC", pHost.Next());
                Assert.Contains("AFC", pHost.Device.Version);
            }
        }

        [Fact]
        public void SetHomeSetsHomeReady()
        {
            using (Host pHost = Host.Connected())
            {
                pHost.Device.SetHome();
                Assert.Equal("RP", pHost.Next());
                Assert.True(pHost.Device.HomeReady);
            }
        }

        [Fact]
        public void ZMovesAddUpInGetZPosition()
        {
            using (Host pHost = Host.Connected())
            {
                // The expected 1070 is 1000 + 100 − 30: the first call sets the position, and the
                // other two move it by 100 and by −30.
                pHost.Device.ZMove(1000, false, false);
                pHost.Device.ZMove(100, true, true);
                pHost.Device.ZMove(30, true, false);
                Assert.Equal(new[] { "OK", "OK", "OK" }, new[] { pHost.Next(), pHost.Next(), pHost.Next() });
                pHost.Device.GetZPosition();
                // GetZPosition's reply is expected to be the position as plain text.
                Assert.Equal("1070", pHost.Next());
            }
        }

        [Fact]
        public void ZFocusSetsFocusOKAfterFiveJAndZFocusEndStopsIt()
        {
            using (Host pHost = Host.Connected())
            {
                // The replies "10" and "0" below expect the controller to step by 10 from 20
                // toward a focus position of 0, then answer J on each later tick.
                pHost.Device.ZMove(20, false, true);
                Assert.Equal("OK", pHost.Next());
                // each reply with "+" where FocusOK is set as it comes
                pHost.Device.OnResponse = aReply => pHost.Replies.Add(aReply + (pHost.Device.FocusOK ? "+" : ""));
                pHost.Device.ZFocus();
                // FocusOK is expected to stay false through the first four J replies and be true
                // by the time the fifth is handled.
                Assert.Equal(new[] { "10", "0", "J", "J", "J", "J", "J+" }, Enumerable.Range(0, 7).Select(i => pHost.Next()));

                pHost.Device.ZFocusEnd();
                // J replies can still arrive before the OK that answers the stop command, so they
                // are skipped.
                while (pHost.Next() != "OK")
                {
                }
                // This pause is long enough for further focus replies to arrive if focusing had
                // not stopped.
                Thread.Sleep(300);
                Assert.Empty(pHost.Replies);
            }
        }

        [Fact]
        public void CameraCommandReachesTheController()
        {
            using (Host pHost = Host.Connected())
            {
                pHost.Device.SetGain(5);
                Assert.Equal("OK", pHost.Next());
            }
        }

        [Fact]
        public void SilentLineTimesOut()
        {
            // The silent port never answers; a ReadTimeOut of 300 ms brings the timeout well
            // inside Next's 3 s.
            using (Host pHost = Host.Connected("FOCUS_SILENT_PORT", 300))
            {
                string strLog = Host.CaptureLog(() =>
                {
                    pHost.Device.SetGain(5);
                    // Next is called inside the capture because the timeout is logged while the
                    // test waits; the device is expected to pass "No Read" as a reply, log "time
                    // out" and send a message.
                    Assert.Equal("No Read", pHost.Next());
                });
                Assert.Contains("time out", strLog);
                Assert.True(pHost.Messages.TryTake(out _, 1000));
            }
        }
    }
}
