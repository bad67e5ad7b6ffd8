/*
 * Pairs a player's name with its connection details. TalvoraEndPoint holds both, fixed at
 * construction.
 */
using Talvora.Core.Player;

namespace Talvora.Core
{
    /// <summary>Where a player answers: TalvoraFactory.Create makes the player from it.</summary>
    public interface ITalvoraEndPoint
    {
        string Name { get; }
        ConnectionInfo ConnectionInfo { get; }
    }

    internal sealed class TalvoraEndPoint : ITalvoraEndPoint
    {
        public TalvoraEndPoint(string name, ConnectionInfo connectionInfo)
        {
            Name = name;
            ConnectionInfo = connectionInfo;
        }

        public string Name { get; }
        public ConnectionInfo ConnectionInfo { get; }
    }
}
