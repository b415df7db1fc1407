// Stand-in for Steamworks.NET's id types and result codes (AppId_t, CGameID, CSteamID, EResult): plain value wrappers.
using System;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;

        public static explicit operator AppId_t(uint value) => new AppId_t(value);
        public static explicit operator uint(AppId_t that) => that.m_AppId;
        public static bool operator ==(AppId_t x, AppId_t y) => x.m_AppId == y.m_AppId;
        public static bool operator !=(AppId_t x, AppId_t y) => !(x == y);
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object other) => other is AppId_t id && Equals(id);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    /// <summary>A game id; for a Steam app it is the app id (the type and mod bits are 0).</summary>
    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        public CGameID(ulong GameID) => m_GameID = GameID;
        public CGameID(AppId_t nAppID) => m_GameID = nAppID.m_AppId & 0xFFFFFFul;

        public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFFul));

        public static explicit operator CGameID(ulong value) => new CGameID(value);
        public static explicit operator ulong(CGameID that) => that.m_GameID;
        public static bool operator ==(CGameID x, CGameID y) => x.m_GameID == y.m_GameID;
        public static bool operator !=(CGameID x, CGameID y) => !(x == y);
        public bool Equals(CGameID other) => m_GameID == other.m_GameID;
        public override bool Equals(object other) => other is CGameID id && Equals(id);
        public override int GetHashCode() => m_GameID.GetHashCode();
        public override string ToString() => m_GameID.ToString();
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) => m_SteamID = ulSteamID;

        public static explicit operator CSteamID(ulong value) => new CSteamID(value);
        public static explicit operator ulong(CSteamID that) => that.m_SteamID;
        public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
        public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object other) => other is CSteamID id && Equals(id);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }
}
