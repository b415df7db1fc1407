// Stand-in for Steamworks.NET's Callback<T> and the callback structs the game receives: registered handlers get the structs that SteamAPI.RunCallbacks delivers.
namespace Steamworks
{
    /// <summary>
    /// Keeps the handler listed in SteamClientStandIn until Unregister or Dispose; RunCallbacks
    /// hands each queued T to every listed handler.
    /// </summary>
    public sealed class Callback<T> : System.IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate func;

        public Callback(DispatchDelegate func) => Register(func);

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        public void Register(DispatchDelegate func)
        {
            this.func = func;
            if (!SteamClientStandIn.callbacks.Contains(this)) SteamClientStandIn.callbacks.Add(this);
        }

        public void Unregister() => SteamClientStandIn.callbacks.Remove(this);

        public void Dispose() => Unregister();

        internal void Dispatch(T param) => func?.Invoke(param);
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }
}
