// Stand-in for the Steam client API (Steamworks.NET): ids, result codes, callback structs and the warning hook.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    /// <summary>
    /// Holds only three codes, with the same values as Steamworks.NET, whose EResult lists many
    /// more.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8,
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }

        public static explicit operator AppId_t(uint value) => new AppId_t(value);
        public static explicit operator uint(AppId_t that) => that.m_AppId;
        public override string ToString() => m_AppId.ToString();
    }

    // A 64-bit game id; for a plain Steam app it is the app id.
    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(ulong GameID) { m_GameID = GameID; }
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId & 0xFFFFFFUL; }

        public static explicit operator CGameID(ulong value) => new CGameID(value);
        public static explicit operator ulong(CGameID that) => that.m_GameID;
        public override string ToString() => m_GameID.ToString();
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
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
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }
}
