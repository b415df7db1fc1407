// Stand-in for Steamworks.NET's SteamAPI, SteamClient, SteamUtils, SteamUser and its self-checks: answers from SteamClientStandIn (no client by default).
using System.Runtime.InteropServices;
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamAPI
    {
        /// <summary>False: the host starts the game itself, so Steam never needs to relaunch it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        /// <summary>True only while a client runs (SteamClientStandIn.LogOn).</summary>
        public static bool Init()
        {
            SteamClientStandIn.apiInitialized = SteamClientStandIn.running;
            return SteamClientStandIn.apiInitialized;
        }

        public static void Shutdown()
        {
            SteamClientStandIn.apiInitialized = SteamClientStandIn.statsReceived = false;
            SteamClientStandIn.ClearQueue();
        }

        /// <summary>Delivers the callbacks queued since the last call to the registered Callback&lt;T&gt; of their type.</summary>
        public static void RunCallbacks()
        {
            if (SteamClientStandIn.Ready) SteamClientStandIn.RunQueued();
        }

        public static bool IsSteamRunning() => SteamClientStandIn.running;
    }

    public static class SteamClient
    {
        /// <summary>Keeps the hook; the stand-in has no warnings to send it.</summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            if (SteamClientStandIn.Ready) SteamClientStandIn.warningHook = pFunction;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => SteamClientStandIn.Ready ? SteamClientStandIn.app : default;
    }

    public static class SteamUser
    {
        public static bool BLoggedOn() => SteamClientStandIn.Ready;
    }

    public static class Packsize
    {
        public const int value = 8;

        [StructLayout(LayoutKind.Sequential, Pack = value)]
        struct Probe
        {
            public uint first;
            public ulong second;
        }

        /// <summary>Checks that the marshaller lays callback structs out with this pack size (a uint then a ulong: 16 bytes at pack 8).</summary>
        public static bool Test() => Marshal.SizeOf<Probe>() == 16;
    }

    public static class DllCheck
    {
        /// <summary>True: there is no native Steam library whose version could mismatch.</summary>
        public static bool Test() => true;
    }
}
