/*
 * Holds one leaderboard entry for Unity's IScore interface and reports its value through
 * SteamSocial.Instance.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Handelabra
{
	/// <summary>
	/// Steam social score.
	/// </summary>
	public class SteamSocialScore : IScore
	{

		public SteamSocialScore() {
		}

		public SteamSocialScore(string leaderboardID, string userID, int rank, long value) {
			this.leaderboardID = leaderboardID;
			this.userID = userID;
			this.rank = rank;
			this.value = value;

		}

		#region Public Methods

		public void ReportScore(Action<bool> callback) {
			// Sends only value and leaderboardID; rank and userID play no part in reporting.
			SteamSocial.Instance.ReportScore(value, leaderboardID, callback);
		}

		public override string ToString() {
			return string.Format("[SteamSocialScore: leaderboardID={0}, rank={1}, userID={2}, value={3}]", leaderboardID, rank, userID, value);
		}

		#endregion

		#region IScore implementation

		public DateTime date {
			get {
				// The date is not stored: each read returns the current local time, not the time
				// the score was made.
				return DateTime.Now;
			}
		}

		public string formattedValue {
			get {
				return this.value.ToString();
			}
		}

		public string leaderboardID { get; set; }

		/// <summary>
		/// rank and userID are set only by the four-argument constructor; the parameterless one
		/// leaves them at 0 and null.
		/// </summary>
		public int rank { get; private set; }

		public string userID { get; private set; }

		public long value { get; set; }

		#endregion

	}
}
