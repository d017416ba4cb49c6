using ZALVETIA.Essentials;

using System;

using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// User.
	/// </summary>
	public class User : DependencyObject
	{
		#region Flags
		/// <summary>
		/// User features.
		/// </summary>
		[Flags]
		public enum UserFeatures
		{
			/// <summary>
			/// All bits set, so every feature flag, including later ones, tests as present.
			/// </summary>
			Everything = -1,
			DisplayName = 1 << 0,
			UserPic = 1 << 1
		}
		#endregion

		#region Instance Control
		/// <summary>
		/// Initializes a new instance of the <see cref="CS.UserHandling.User"/> class.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="userDisplayName">User display name.</param>
		/// <param name="features">Features.</param>
		public User(string userId, string userDisplayName, UserFeatures features = UserFeatures.Everything)
		{
			UserId = userId;
			UserDisplayName = userDisplayName;
			Features = features;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CS.UserHandling.User"/> class.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="userDisplayName">User display name.</param>
		/// <param name="userPic">User pic.</param>
		/// <param name="features">Features.</param>
		public User(string userId, string userDisplayName, Texture2D userPic, UserFeatures features = UserFeatures.Everything)
		{
			// Unlike the other constructor, this one also sets the picture.
			UserId = userId;
			UserDisplayName = userDisplayName;
			UserPic = userPic;
			Features = features;
		}
		#endregion

		#region Methods
		///<summary>Returns true if Valid.</summary>
		public bool Valid { get { return UserId != null; } }
		#endregion

		#region Properties
		private string _userId;
		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>User identifier.</value>
		public string UserId
		{
			get { return _userId; }
			internal set
			{
				// Skips the change notice when the id is unchanged.
				if (_userId == value)
				{
					return;
				}

				_userId = value;
				SetChanged();
			}
		}

		private string _userDisplayName;
		/// <summary>
		/// Gets the user display name.
		/// </summary>
		/// <value>User display name.</value>
		public string UserDisplayName
		{
			get { return _userDisplayName; }
			internal set
			{
				// Skips the change notice when the name is unchanged.
				if (_userDisplayName == value)
				{
					return;
				}

				_userDisplayName = value;
				SetChanged();
			}
		}

		private Texture2D _userPic;
		/// <summary>
		/// Gets or sets the user pic.
		/// </summary>
		/// <value>The user pic.</value>
		public Texture2D UserPic
		{
			get { return _userPic; }
			set
			{
				// Always raises a change notice, even when the same texture is assigned again.
				_userPic = value;
				SetChanged();
			}
		}

		/// <summary>
		/// Gets the features.
		/// </summary>
		/// <value>The features.</value>
		public UserFeatures Features { get; private set; } = UserFeatures.Everything;

		/// <summary>
		/// Returns <see cref="T:CS.UserHandling.User"/>.
		/// </summary>
		/// <returns>UserId: UserDisplayName.</returns>
		public override string ToString()
		{
			return "Id: " + UserId + " - DisplayName: " + UserDisplayName;
		}
		#endregion
	}
}
