/*
 * Checks the static Lanviza_Com link against a local TcpListener, and the text that Lanviza_Com
 * and Lanviza_Cmd give for status codes and results. Because the link is static and shared, each
 * test closes it in a finally block, so the next test starts unconnected.
 */
using System.Net;
using System.Net.Sockets;
using ObleDor;
using Xunit;

namespace PTX_control.Tests
{
    public class LanvizaComTests
    {
        [Fact]
        public void LanLinkOpensOnceAndCloses()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(Lanviza_Com.Open(ComDev.CONN_LAN, "127.0.0.1", (uint)port));
                Assert.True(Lanviza_Com.IsLAN());
                // A second Open while the link is already open returns false.
                Assert.False(Lanviza_Com.Open(ComDev.CONN_LAN, "127.0.0.1", (uint)port));
                Assert.True(Lanviza_Com.Close());
                Assert.True(Lanviza_Com.IsNONE());
            }
            finally
            {
                Lanviza_Com.Close();
                listener.Stop();
            }

            // With the listener stopped the connection is refused, so Open fails and the link
            // stays in the NONE state.
            Assert.False(Lanviza_Com.Open(ComDev.CONN_LAN, "127.0.0.1", (uint)port));
            Assert.True(Lanviza_Com.IsNONE());
        }

        [Fact]
        public void SetCommandThatThrowsReportsTheException()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Assert.True(Lanviza_Com.Open(ComDev.CONN_LAN, "127.0.0.1", (uint)((IPEndPoint)listener.LocalEndpoint).Port));
                // Under Mono the send throws (its error box is WPF's, absent here), so the command ends in SetCommand's catch.
                Assert.False(Lanviza_Cmd.set_pt_tally(true));
                // After the exception, the last result and its message stay readable through these
                // getters.
                Assert.Equal(Eval.EXCEPTION, Lanviza_Cmd.get_com_result());
                Assert.Equal("connection error", Lanviza_Cmd.get_com_result_msg());
            }
            finally
            {
                Lanviza_Com.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void FailureMessagesNameEachCode()
        {
            Assert.Equal("ACK", Lanviza_Com.ConvertToAckString(0x20));
            Assert.Equal("NAK_BUSY", Lanviza_Com.ConvertToAckString(0x41));
            Assert.Equal("NAK_BCC", Lanviza_Com.ConvertToAckString(0x42));
            Assert.Equal("NAK_NO_CMD", Lanviza_Com.ConvertToAckString(0x81));
            Assert.Equal("NAK_INIT", Lanviza_Com.ConvertToAckString(0x82));
            Assert.Equal("NAK_STATE", Lanviza_Com.ConvertToAckString(0x83));
            Assert.Equal("NAK_LENGTH", Lanviza_Com.ConvertToAckString(0x84));
            Assert.Equal("NAK_PARAMETER", Lanviza_Com.ConvertToAckString(0x85));
            Assert.Equal("NAK_MOVE", Lanviza_Com.ConvertToAckString(0x86));
            // Any code outside the known set, here 0x99, falls back to NAK_UnKnown.
            Assert.Equal("NAK_UnKnown", Lanviza_Com.ConvertToAckString(0x99));

            Assert.Equal("OK", Lanviza_Com.ConvertToSendStatus(Eval.OK));
            Assert.Equal("NG", Lanviza_Com.ConvertToSendStatus(Eval.NG));
            Assert.Equal("TIMEOUT", Lanviza_Com.ConvertToSendStatus(Eval.TIMEOUT));
            Assert.Equal("BCC", Lanviza_Com.ConvertToSendStatus(Eval.BCC));
            Assert.Equal("DISCON", Lanviza_Com.ConvertToSendStatus(Eval.DISCON));
            Assert.Equal("SYSTEM", Lanviza_Com.ConvertToSendStatus(Eval.SYSTEM));
            // LENGTH has no name of its own in ConvertToSendStatus and comes back as UnKnown.
            Assert.Equal("UnKnown", Lanviza_Com.ConvertToSendStatus(Eval.LENGTH));
        }
    }
}
