/*
 * Wraps a Steam user's CSteamID as a Unity IUserProfile, answering each property by querying
 * SteamFriends on every read rather than caching. The properties are virtual so the local-user
 * subclass can answer for the current account, and both classes share PersonaStateToUserState to
 * map Steam presence onto Unity's smaller UserState set.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

namespace Handelabra
{
	/// <summary>
	/// Steam social user.
	/// </summary>
	public class SteamSocialUser : IUserProfile
	{
		private CSteamID player;
	
		protected SteamSocialUser() {
		}
		
		public SteamSocialUser(CSteamID user) {
			this.player = user;

		}

		#region Public Methods

		public override string ToString() {
			return string.Format("[SteamSocialUser: userName={0}, id={1}, isFriend={2}, state={3}]", userName, id, isFriend, state);
		}

		#endregion

		#region IUserProfile implementation

		public virtual string userName {
			get {
				return SteamFriends.GetFriendPersonaName(this.player);
			}
		}

		public virtual string id {
			get {
				// The id is the 32-bit account part of the CSteamID in decimal, not the full
				// 64-bit Steam id.
				return player.GetAccountID().m_AccountID.ToString();
			}
		}
		
		public virtual bool isFriend {
			get {
				return SteamFriends.GetFriendRelationship(this.player) == EFriendRelationship.k_EFriendRelationshipFriend;
			}
		}
		
		public virtual UnityEngine.SocialPlatforms.UserState state {
			get {
				EPersonaState steamState = SteamFriends.GetFriendPersonaState(this.player);
				
				return PersonaStateToUserState(steamState);
			}
		}
		
		public virtual Texture2D image {
			get {
				return null;
			}
		}

		protected UnityEngine.SocialPlatforms.UserState PersonaStateToUserState(EPersonaState steamState)
		{
			switch (steamState)
			{
				// Snooze counts as away, and trading and playing both become plain Online, so
				// Unity callers cannot tell them apart from Online.
				case EPersonaState.k_EPersonaStateAway:
				case EPersonaState.k_EPersonaStateSnooze:
				{
					return UnityEngine.SocialPlatforms.UserState.OnlineAndAway;
				}
				case EPersonaState.k_EPersonaStateBusy:
				{
					return UnityEngine.SocialPlatforms.UserState.OnlineAndBusy;
				}
				case EPersonaState.k_EPersonaStateLookingToTrade:
				case EPersonaState.k_EPersonaStateLookingToPlay:
				{
					return UnityEngine.SocialPlatforms.UserState.Online;
				}
				case EPersonaState.k_EPersonaStateOffline:
				{
					return UnityEngine.SocialPlatforms.UserState.Offline;
				}
				case EPersonaState.k_EPersonaStateOnline:
				{
					return UnityEngine.SocialPlatforms.UserState.Online;
				}

				// Any persona state not listed above is reported as Offline.
				default:
				{
					return UnityEngine.SocialPlatforms.UserState.Offline;
				}
			}
		}
		#endregion
	}
}
