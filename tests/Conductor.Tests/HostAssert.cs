using AndroidHost;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>What the app tests assert of the host's screen.</summary>
    internal static class HostAssert
    {
        /// <summary>Runs a command and waits for the text on screen.</summary>
        public static void See(this AppHost host, string command, string text)
        {
            host.Run(command);
            Assert.True(host.WaitFor(text), host.Show());
        }
    }
}
