// Stand-in for Steamworks.NET (namespace Steamworks) and its usual global SteamManager component. No
// Steam client here: SteamManager.Initialized is false (not signed in), and the calls answer empty
// values (no name, no friends, offline) so the code can run.

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized
    {
        get { return false; }
    }
}

namespace Steamworks
{
    public struct AccountID_t
    {
        public uint m_AccountID;

        public AccountID_t(uint value)
        {
            m_AccountID = value;
        }

        public override string ToString()
        {
            return m_AccountID.ToString();
        }
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public AccountID_t GetAccountID()
        {
            return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    [System.Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04
    }

    public enum EFriendRelationship
    {
        k_EFriendRelationshipNone = 0,
        k_EFriendRelationshipFriend = 3
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1,
        k_EPersonaStateBusy = 2,
        k_EPersonaStateAway = 3,
        k_EPersonaStateSnooze = 4,
        k_EPersonaStateLookingToTrade = 5,
        k_EPersonaStateLookingToPlay = 6
    }

    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        public static string GetPersonaName()
        {
            return "";
        }

        public static EPersonaState GetPersonaState()
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return "";
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend)
        {
            return EFriendRelationship.k_EFriendRelationshipNone;
        }

        /// <summary>There is no Steam overlay to open.</summary>
        public static void ActivateGameOverlay(string pchDialog)
        {
        }
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0xffffffffffffffff);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public struct GlobalStatsReceived_t
    {
        public EResult m_eResult;
    }

    /// <summary>
    /// Delivers the result of an asynchronous Steam call. Without a Steam client no call is ever
    /// issued (the handle is Invalid), so the handler is never called.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>();
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return CSteamID.Nil;
        }
    }

    public static class SteamUserStats
    {
        // Not signed in: there are no stats or achievements to read or write, so every call fails.

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static SteamAPICall_t RequestGlobalStats(int nHistoryDays)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool GetGlobalStat(string pchStatName, out long pData)
        {
            pData = 0;
            return false;
        }

        public static int GetGlobalStatHistory(string pchStatName, long[] pData, uint cubData)
        {
            return 0;
        }
    }
}
