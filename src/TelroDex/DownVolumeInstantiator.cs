/*
 * While the ConstructionSpot layer is in BuildMode and the Screens layer is in its empty state,
 * spawns one DownVolume prefab per down-volume configuration of the selected brick under
 * brickTransformation, then copies the brick's world position and rotation onto that transform.
 * Selection changes, BuildMode transitions and any Screens change mark the volumes dirty, and
 * LateUpdate rebuilds them once per frame. A BrickChanged event for the selected brick only moves
 * the transform, without respawning.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
	public class DownVolumeInstantiator : InitializationBehaviour
	{
		[SerializeField] private string selectedBrickMetaBindingName = "SelectedBrickMeta";
		/// <summary>
		/// When set, each volume's configured height is replaced by a fixed height of 1000.
		/// </summary>
		[SerializeField] private bool extrudeDownwards = true;

		[Injected] IBinding<BrickHandlerMeta> selectedBrickMetaBinding = null;
		[Injected] ConstructionChangedEventHandler constructionChangedEventHandler = null;
		[Injected] Config_Lego legoConfig = null;
		[Injected] StateManager stateManager = null;
		[SerializeField] string stateManagerName = null;
		/// <summary>
		/// Parent of all spawned volumes, so copying the brick's pose onto it moves every volume
		/// together.
		/// </summary>
		[SerializeField] private Transform brickTransformation = null;

		private bool IsExtrudingDownwards => extrudeDownwards;

		private List<GameObject> instances = new List<GameObject>();

		private bool isDirty = false;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out legoConfig),
				GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName),
				GetService(out stateManager, stateManagerName),
				GetService(out constructionChangedEventHandler)
			);
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();

			if (HasChanged(selectedBrickMetaBinding))
				isDirty = true;
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();

			constructionChangedEventHandler.BrickChanged += OnBrickChanged;

			StateManager.AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield().Append("Screens"), stateManager);

			isDirty = true;
		}

		protected override void OnDisableEx()
		{
			if (constructionChangedEventHandler != null)
			{
				constructionChangedEventHandler.BrickChanged -= OnBrickChanged;
			}

			StateManager.RemoveListener(StateManager_LayerStateChanged);

			ClearInstances();

			base.OnDisableEx();
		}

		private void OnBrickChanged(ConstructionSpot a, Brick brick, bool wasPlaceable, bool isPlaceable)
		{
			if (!selectedBrickMetaBinding.IsBound || !selectedBrickMetaBinding.Data.Valid)
				return;
			
			var selectedBrick = selectedBrickMetaBinding.Data.Brick;
			if (selectedBrick == null)
				return;

			// Only changes to the selected brick move the volumes; other bricks are ignored.
			if (brick != selectedBrick)
				return;
			
			UpdateBrickTransformation(selectedBrick);
		}

		private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
		{
			if (transition.Layer == "ConstructionSpot")
			{
				if (transition.StateFrom == "BuildMode")
					isDirty = true;

				if (transition.StateTo == "BuildMode")
					isDirty = true;
			}
			
			// Screen changes redraw the volumes; UpdateInstances draws them only while no screen is open.
			if(transition.Layer == "Screens")
				isDirty = true;
		}

		void LateUpdate()
		{
			if (!isDirty)
				return;
			
			// The flag is cleared before rebuilding, so a request raised during the rebuild is
			// kept for the next frame.
			isDirty = false;

            UpdateInstances();
        }

		private void UpdateInstances()
		{
			ClearInstances();

			if (stateManager.GetState("ConstructionSpot") != "BuildMode")
				return;
			
			// Nothing is drawn while a screen is open.
			if(!stateManager.IsSet("Screens", ""))
				return;

			if (!selectedBrickMetaBinding.IsBound || !selectedBrickMetaBinding.Data.Valid)
				return;

			var brick = selectedBrickMetaBinding.Data.Brick;
			if (brick == null)
				return;

			var configuration = brick.BrickConfiguration;
			if (configuration == null)
				return;

			foreach (var volumeConfiguration in configuration.DownVolumeConfigurations)
			{
				var top = volumeConfiguration.top;
				int height = volumeConfiguration.height;
				if (IsExtrudingDownwards)
				{
					// For example, a configured height of 3 yields a scale of (20, 3, 20) without
					// extrusion and (20, 1000, 20) with it.
					height = 1000;
				}
				
				// The x component of the scale takes widthY and the z component takes widthX; both
				// are 20, so the footprint is square.
				int widthX = 20;
				int widthY = 20;
				var scale = new Vector3(widthY, height, widthX);

				// Each volume is placed at its configuration's top point in brickTransformation's
				// local space.
				GameObject hitProjection = GameObjectHelper.Instantiate(legoConfig.DownVolume, brickTransformation, top, localScale: scale);
            
				instances.Add(hitProjection);
			}

			// The pose is copied after spawning, so the new volumes end up at the brick's current
			// position.
			UpdateBrickTransformation(brick);
		}

		private void ClearInstances()
		{
			foreach (var a in instances)
			{
				a.DestroyImmediate();
			}

			instances.Clear();
		}

		/// <summary>
		/// Only position and rotation are copied; brickTransformation keeps its own scale.
		/// </summary>
		private void UpdateBrickTransformation(Brick brick)
		{
			var brickWorldTransform = brick.transform;
			brickTransformation.position = brickWorldTransform.position;
			brickTransformation.rotation = brickWorldTransform.rotation;
		}
	}
}
