namespace Talvora.Core.Player
{
    /// <summary>How pairing with and connecting to a player ended.</summary>
    public enum ConnectionState
    {
        Successed,
        Failed,
        Cancelled,
        NotTalvora,
        Registered,

        // The names other callers give the same states: MainActivityHelper tests the result of
        // ConnectWithDialogAsync, SettingsClone that of RegisterWithUIAsync (Registered once paired).
        Connected = Successed,
        FailedToConnect = Failed,
        Canceled = Cancelled,
        Success = Registered,
    }
}
