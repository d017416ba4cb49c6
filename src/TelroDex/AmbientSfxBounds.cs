/*
 * Fades a looping ambient sound according to how far the selected minifigure stands from this
 * object's grid bounds. A cheat menu can mute each instance and show its volume. AmbientSfxBounds
 * starts the sound once its injected binding resolves, and keeps only a pooled reference to the
 * playing object. Update rewrites that object's volume every frame. AmbientSfxBoundsList collects
 * every AmbientSfxBounds at wake, inactive ones included, and draws a toggle and a slider for
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

namespace TelroDex
{
	/// <summary>
	/// AmbientSFX bounds are add as component to scenes that have Ambient SFX, they act on the SFX manager, and turns off and on SFX as player gets 
	/// within the bounds of the scene. This is meant to ensure there is context-sensitive ambient SFX e.g. no beach wave sfx playing in the space ship scene.
	/// </summary>
	public class AmbientSfxBounds : InitializationBehaviour
	{
		public PoolableReference<AudioObject> audioObjectReference = new PoolableReference<AudioObject>();
		
		[SerializeField]
		string audioItem = "";
		
		[SerializeField, Range(0, 10), Tooltip("In tiles")]
		int border = 1;

		const int tileWidth = 8;
		/// <summary>
		/// One border step is 8 * 20 = 160 world units, so the Range(0, 10) border spans 0 to 1600
		/// units.
		/// </summary>
		const int borderGridSpacing = tileWidth * 20;

		[Injected]
		SelectedMinifigureBinding selectedMinifigureBinding;
		[SerializeField]
		string selectedMinifigureBindingName;

		TransformLegoGridBounds transformLegoGridBounds;
		TransformLegoGridBounds TransformLegoGridBounds 
			=> transformLegoGridBounds != null ? transformLegoGridBounds : transformLegoGridBounds = GetComponent<TransformLegoGridBounds>();

		int BorderWidth => border * borderGridSpacing;

		public bool Debug_Audible { get; set; } = true;
		
		public float Debug_Volume
		{
			get
			{
				var ao = audioObjectReference.Get();
				return ao == null ? 0 : ao.volumeItem;
			}
		}

		protected override System.Collections.IEnumerable AwakeEx()
		{
			// The sound is started only after the binding service resolves. Until then the
			// reference is empty, and Update returns before touching the binding.
			yield return WaitAll(
				base.AwakeEx(), 
				GetService(out selectedMinifigureBinding, selectedMinifigureBindingName));
			var ao = AudioController.Play(audioItem, transform, 1f, 0f, Time.time);
			audioObjectReference.Set(ao);
		}

		protected override void OnDestroyEx()
		{
			var ao = audioObjectReference.Get();
			if (ao == null) return;
			ao.Stop(3);
			base.OnDestroyEx();
		}

		void Update()
		{
			var ao = audioObjectReference.Get();
			if (ao == null) return;
			
			var t = selectedMinifigureBinding.Data;
			if (t == null) return;
			
			var bounds = TransformLegoGridBounds.WorldBounds;
			var dist = Mathf.Sqrt(bounds.SqrDistance(t.transform.position));
			// With border 1, BorderWidth is 160. A distance of 40 gives InverseLerp(160, 0, 40) =
			// 0.75, and 160 or more gives 0. With border 0 the sound plays at 1 only inside the
			// bounds, where the distance is 0.
			var vol = BorderWidth > 0 ? Mathf.InverseLerp(BorderWidth, 0, dist) : (dist > 0 ? 0f : 1f);
			
			
			if (!Debug_Audible)
			{
				vol = 0;
			}
			
			ao.volumeItem = vol;
		}
	}

	
	public class AmbientSfxBoundsList : InitializationBehaviour
	{
		List<AmbientSfxBounds> ambients;

		protected override System.Collections.IEnumerable AwakeEx()
		{
			ambients = FindObjectsOfType<AmbientSfxBounds>(true).ToList();
			return base.AwakeEx();
		}

		[CheatGuiCustomContent]
		ZALVETIA.Essentials.CheatGui.Cursor DrawList(ZALVETIA.Essentials.CheatGui.Cursor cursor, bool isRenderPass)
		{
			for (int i = 0; i < ambients.Count; i++)
			{
				var ab = ambients[i];
				// The toggle writes straight back into Debug_Audible, which Update then uses to
				// force the volume to 0.
				ab.Debug_Audible = CheatGui.Toggle(ref cursor, isRenderPass, ab.Debug_Audible, ab.name ?? "");
				if (isRenderPass)
				{
					var lr = cursor.LastRect;
					// The read-only slider is drawn over the right half of the toggle's row.
					lr.x += lr.width * 0.5f;
					GUI.HorizontalSlider(lr, ab.Debug_Volume, 0, 1);
				}
			}
			return cursor;
		}
	}
}
