/*
 * Checks the host's answer to a cdata poll: a configured terminal gets option text naming its
 * serial number, while an unknown serial number gets a bare OK.
 */
using System.Threading.Tasks;
using Xunit;

namespace VelraTro.Security.Hardware.ZKT.Tests
{
    public class HostTests : IClassFixture<TerminalHost>
    {
        private readonly TerminalHost _host;

        public HostTests(TerminalHost host) => _host = host;

        [Fact]
        public async Task KnownTerminalGetsItsOptionText()
        {
            Assert.StartsWith("GET OPTION FROM:ATT2400001\n", await _host.GetAsync("/iclock/cdata?SN=ATT2400001"));
        }

        [Fact]
        public async Task UnknownTerminalGetsOK()
        {
            Assert.Equal("OK\n", await _host.GetAsync("/iclock/cdata?SN=UNKNOWN"));
        }
    }
}
