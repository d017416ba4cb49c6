/*
 * Draws a cheat-menu section that lists the stored savegames as buttons, filtered by a search
 * field. Clicking an entry decodes its Base64 data and restarts the game with that profile. The
 * whole section stays disabled until the profiles handler reports its profile state as Loaded.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.IMGUI;
using ZALVETIA.GameSDK.Profiles;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	public class CheatGUISavegameLoader : MonoBehaviour
	{
		[SerializeField]
		private CheatGUISavegameLoaderData Base64SavegamesContainer;

		private GenericDictionary<string, string> Base64Savegames => Base64SavegamesContainer.Base64Savegames;

		private SearchField searchField = new SearchField();

		private string newSavegameName;

		[CheatGuiCustomContent]
		private Cursor DrawGui(Cursor cursor, bool isRenderPass)
		{
			using (new GUIEnabledScope(SingletonInitializationBehaviour<ProfilesHandler>.instance.ProfileState == ProfilesHandler.State.Loaded))
			{
				searchField.Draw(ref cursor);
				CheatGui.Label(ref cursor, isRenderPass, "Restart Game with", "", CheatGui.CheatGUILabelStyle.Header_2);
				GUIStyle leftAlignedButtonStyle = new GUIStyle(CheatGui.buttonStyle)
				{
					alignment = TextAnchor.MiddleLeft
				};
				foreach (KeyValuePair<string, string> savegame in Base64Savegames)
				{
					string savegameName = savegame.Key;
					// The button is only drawn and checked for names that pass the filter, so
					// hidden entries cannot be clicked.
					if (IsMatchingSearch(savegameName, searchField) && CheatGui.Button(ref cursor, isRenderPass, savegameName, TextAnchor.MiddleCenter, "", leftAlignedButtonStyle))
					{
						SingletonInitializationBehaviour<ProfilesHandler>.instance.RestartWithProfile(Convert.FromBase64String(savegame.Value));
						// Leaves the loop at the first clicked entry, so one click restarts with
						// exactly one savegame.
						break;
					}
				}
				return cursor;
			}
		}

		private static bool IsMatchingSearch(string savegameName, SearchField searchField)
		{
			if (searchField.IsEmpty)
			{
				return true;
			}
			// Case-insensitive substring match: for example, the search "lvl" matches "Boss_LVL3".
			string text = searchField.Text.ToLowerInvariant();
			return savegameName.ToLowerInvariant().Contains(text);
		}
	}
}
