/*
 * Stores named constructions for one construction spot as binary blobs, each with a Finished flag,
 * and decodes them on request with a per-name cache. It also draws a cheat GUI panel for the spot.
 * The panel lists these constructions together with the user constructions that the
 * ConstructionsProfile holds for the same spot. Each row has a button to load the construction
 * into the spot, one to copy its JSON, and one to fold out its bricks.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace TelroDex
{
	/// <summary>
	/// handler that stores constructions for each construction spot.
	/// </summary>
	[ExecuteInEditMode]
	[CheatGuiExtendedComponentTitle]
	public class SerializedConstructionSpotConstructions : InitializationBehaviour
	{
		// we need to store the complete construction spot inside of the profile for runtimeloading this specific spot
		private static ConstructionsProfile constructionsProfile; // shared static

		/// <summary>
		/// Each Data blob is decoded with FromBinary, and the entry's Finished flag is copied onto
		/// the decoded object.
		/// </summary>
		[SerializeField]
		private List<NamedConstruction> constructions = new List<NamedConstruction>();

		// we can load one time and store it here for runtime cache (used by constructionsprofile handler)
		private Dictionary<string, SerializedConstruction> runtimeCache = new Dictionary<string, SerializedConstruction>();

		[Injected]
		private ConstructionSpot constructionSpot = null;

		/// <summary>
		/// Name of the one construction whose details are open; matching is by name, so
		/// constructions that share a name open and close together.
		/// </summary>
		private string currentDetailedSerializedLevelConstruction = null;

		public string ExtendedComponentTitle { get { return "SerializedConstructions " + constructionSpot.gameObject.name; } }

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out constructionSpot)
			);
		}

		#region runtime queries

		public SerializedConstruction GetConstruction(string name)
		{
			SerializedConstruction construction;
			// A name is decoded only once; when the matching entry is not Valid, construction
			// stays null and that null is cached, so later calls return null without checking the
			// list again.
			if (!runtimeCache.TryGetValue(name, out construction))
			{
				var namedConstruction = constructions.FirstOrDefault(x => x.Name == name);
				if (namedConstruction.Valid)
				{
					construction = SerializedConstructionExtensions.FromBinary(namedConstruction.Data);
					construction.Finished = namedConstruction.Finished;
				}
				runtimeCache.Add(name, construction);
			}
			return construction;
		}

		/// <summary>
		/// Checks only the stored list by name, so it is true even for an entry whose Valid is
		/// false.
		/// </summary>
		public bool HasConstruction(string name)
		{
			return constructions.Any(x => x.Name == name);
		}
		#endregion

		[CheatGuiCustomContent]
		private Cursor DrawLoadButtons(Cursor cursor, bool isRenderingPass)
		{
			// The buttons are disabled when no spot is resolved; GUI.enabled is restored at the
			// end so later GUI drawing is not left disabled.
			GUI.enabled = constructionSpot != null;
			if (CheatGui.Button(ref cursor, isRenderingPass, "CurrentConstruction to json"))
			{
				// Builds a snapshot named "RuntimeCopy" from the spot's current bricks and logs it
				// as JSON.
				var ser = ConstructionSerializer.CreateSerializedConstruction(constructionSpot.GetSerializableBricks(), "RuntimeCopy");
				ser.Finished = constructionSpot.ConstructionFinishedBinding.Data;
				CSDebug.Log(ser.ToJson());
			}
			CheatGui.PropertySpace(ref cursor);
			CheatGui.Label(ref cursor, isRenderingPass, "Serialized constructions (spot)");
			foreach (var s in constructions)
			{
				// The GUI decodes every entry on each call and does not use the runtime cache.
				var construction = SerializedConstructionExtensions.FromBinary(s.Data);
				DrawConstruction(ref cursor, isRenderingPass, construction);
			}

			if (constructionsProfile == null)
			{
				// experimental line for empty gos... Not sure if this works.
				constructionsProfile = GameObject.FindObjectOfType<ConstructionsProfile>();
			}

			// Looks up the profile level by this spot's name; the profile reference is static and
			// shared by all instances.
			var l = constructionsProfile.GetSerializedLevel(constructionsProfile.GetSpotName(constructionSpot));
			if (l != null && l.LevelConstructions != null)
			{
				// The profile heading is drawn only when at least one entry is Valid, and invalid
				// entries are skipped.
				if (l.LevelConstructions.Count(x => x.Valid) > 0)
				{
					CheatGui.Label(ref cursor, isRenderingPass, "User constructions (Profile.dat)");
					foreach (var s in l.LevelConstructions)
					{
						if (s.Valid)
						{
							var construction = SerializedConstructionExtensions.FromBinary(s.ConstructionData);
							construction.Name = s.ConstructionName;
							DrawConstruction(ref cursor, isRenderingPass, construction);
						}
					}
				}
			}

			GUI.enabled = true;
			return cursor;
		}

		private void DrawConstruction(ref Cursor cursor, bool isRenderingPass, SerializedConstruction construction)
		{
			// The row is split into widths of 80%, 10% and the rest. For example, a 500-wide row
			// gives Load 0–400, Json 400–450 and the foldout from 450 with width 50.
			var groupRect = cursor.Allocate(0);

			var r = groupRect;
			r.width *= 0.8f;
			if (CheatGui.Button(ref r, ref cursor, isRenderingPass, $"Load {construction.Name.Quoted()}", TextAnchor.MiddleLeft))
			{
				// Loads into this spot, and the profile decides whether sandbox mode applies to
				// this spot and construction name.
				ConstructionSerializer.RuntimeLoadSerializedConstruction(construction, constructionSpot, constructionsProfile.IsSandboxModeOn(constructionSpot, construction.Name));

				// Re-generate the navmesh, if the load button was a thing during walking. Not when editing.
				if (!constructionSpot.IsSelectedAndInConstructionSpotBuildMode)
				{
					// quick hack
					ReflectionExtensions.GetMethod(typeof(ConstructionSpotBuildGraphHandler), "CreateGraph", false).method.Invoke(constructionSpot.GetComponent<ConstructionSpotBuildGraphHandler>(), null);
				}
			}
			r.x += r.width;
			r.width = r.width / 0.8f * 0.1f;
			if (CheatGui.Button(ref r, ref cursor, isRenderingPass, $"Json"))
			{
				var str = construction.ToJson();
				GUIUtility.systemCopyBuffer = str;
				CSDebug.Log(str);
			}
			r.x += r.width;
			var isSet = (construction.Name == currentDetailedSerializedLevelConstruction);
			// Clicking the open construction closes it, and clicking another one moves the details
			// to that one.
			if (CheatGui.Button(ref r, ref cursor, isRenderingPass, CheatGui.GetFoldoutPrefix(true)))
			{
				isSet = !isSet;
				currentDetailedSerializedLevelConstruction = isSet ? construction.Name : null;
			}

			if (isSet)
			{
				CheatGui.Label(ref cursor, isRenderingPass, $"Name\t: {construction.Name}", "", CheatGui.CheatGUILabelStyle.DateTime);
				CheatGui.Label(ref cursor, isRenderingPass, $"Finished\t: {construction.Finished}", "", CheatGui.CheatGUILabelStyle.DateTime);
				CheatGui.Label(ref cursor, isRenderingPass, $"Bricks ({construction.Bricks.Count})", "", CheatGui.CheatGUILabelStyle.DateTime);

				cursor.Indent(20);
				foreach (var b in construction.Bricks)
				{
					// Position is cast to Vector3 only for the printed text.
					CheatGui.Label(ref cursor, isRenderingPass, $"id={b.LegoBrickId} color={b.LegoColorId} pos={(Vector3)b.Position} rot={b.Rotation}", "", CheatGui.CheatGUILabelStyle.DateTime);
				}
				cursor.Indent(-20);
			}
		}
	}
}
