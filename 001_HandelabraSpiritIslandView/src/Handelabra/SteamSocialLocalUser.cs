/*
 * Presents the signed-in Steam account through Unity's ILocalUser interface, reading name, id and
 * presence for the current user instead of for a stored CSteamID. Authentication starts nothing:
 * both overloads only report whether SteamManager is already initialized, and authenticated reads
 * that same flag. LoadFriends fills the friends list from Steam's immediate-friends set, and the
 * friends property returns a new array copied from it, so friends stays empty until LoadFriends
 * has run.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Linq;
using System;
using Steamworks;

namespace Handelabra
{
    public class SteamSocialLocalUser : SteamSocialUser, ILocalUser {
        
        private List<SteamSocialUser> _friends = new List<SteamSocialUser>();

        /// <summary>
        /// Uses the protected base constructor, so the inherited CSteamID stays default; the
        /// overridden properties ask Steam about the current user instead.
        /// </summary>
        public SteamSocialLocalUser() : base() {
        }

        public void Authenticate(Action<bool> callback) {
            bool initialized = SteamManager.Initialized;
            
            if (callback != null)
            {
                callback(initialized);
            }
        }
        
        public void Authenticate(Action<bool, string> callback) {
            bool initialized = SteamManager.Initialized;
            if (callback != null)
            {
                callback(initialized, null);
            }
        }
        
        public void LoadFriends(Action<bool> callback) {
            _friends.Clear();
            
            EFriendFlags flags= EFriendFlags.k_EFriendFlagImmediate;

            // The same flags must go to GetFriendCount and GetFriendByIndex so that the index
            // range matches the counted set.
            int count = SteamFriends.GetFriendCount(flags);
            
            for (int i = 0; i < count; i++)
            {
                SteamSocialUser friend = new SteamSocialUser(SteamFriends.GetFriendByIndex(i, flags));
                
                _friends.Add(friend);
            }
            
            if (callback != null)
            {
                // Reports success regardless of the result; a count of zero still succeeds with an
                // empty list.
                callback(true);
            }
        }


        public IUserProfile[] friends
        {
            get
            {
                return _friends.ToArray();
            }
        }


        public bool authenticated
        {
            get
            {
                return SteamManager.Initialized;
            }
        }


        public bool underage
        {
            get
            {
                return false;
            }
        }

        public override string userName {
            get
            {
                return SteamFriends.GetPersonaName();
            }
        }

        public override string id {
            get
            {
                CSteamID player = SteamUser.GetSteamID();
                AccountID_t accountId = player.GetAccountID();
                // Returns the 32-bit account number as decimal text, the same format
                // SteamSocialUser.id uses for friends, so ids from both can be compared.
                return accountId.m_AccountID.ToString();
            }
        }

        public override bool isFriend {
            get
            {
                return true;
            }
        }

        public override UnityEngine.SocialPlatforms.UserState state {
            get
            {
                EPersonaState steamState = SteamFriends.GetPersonaState();
                
                return PersonaStateToUserState(steamState);
            }
        }
        
        public override Texture2D image {
            get
            {
                return null;
            }
        }
    }
}
