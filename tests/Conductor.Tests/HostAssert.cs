using System;
using System.Reflection;
using AndroidHost;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>What the app tests assert of the host's screen, and of the handlers the app leaves on events.</summary>
    internal static class HostAssert
    {
        /// <summary>Runs a command and waits for the text on screen.</summary>
        public static void See(this AppHost host, string command, string text)
        {
            host.Run(command);
            Assert.True(host.WaitFor(text), host.Show());
        }

        /// <summary>The handlers attached to an event of the owner (null: a static event of the type).</summary>
        public static Delegate[] Handlers(Type type, object owner, string name)
        {
            var field = type.GetField(name, BindingFlags.NonPublic | (owner == null ? BindingFlags.Static : BindingFlags.Instance));
            return (field.GetValue(owner) as Delegate)?.GetInvocationList() ?? Array.Empty<Delegate>();
        }
    }
}
