/*
 * Applies the game's music, environment, SFX and voice volume settings to configured groups of
 * audio categories. Each category's volume is scaled from the value it had when first read. The
 * first UpdateVolumes call, reached from OnEnableEx, snapshots those starting volumes. After that,
 * each frame compares each setting with the last value applied and rewrites a group's categories
 * only when its setting has changed.
 */
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

namespace TelroDex
{
	public class  AudioControllerVolumeUpdater : InitializationBehaviour
	{
		[SerializeField]
		string[] musicCategories;

		[SerializeField]
		string[] environmentCategories;

		[SerializeField]
		string[] sfxCategories;

		[SerializeField]
		string[] voiceCategories;

		/// <summary>
		/// These start at -1, so on the first call every setting other than -1 differs and each
		/// group is written once.
		/// </summary>
		float lastMusicVolume = -1;
		float lastEnvironmentVolume = -1;
		float lastSfxVolume = -1;
		float lastVoiceVolume = -1;

		float[] musicCategoriesInitialVolumes;
		float[] environmentCategoriesInitialVolumes;
		float[] sfxCategoriesInitialVolumes;
		float[] voiceCategoriesInitialVolumes;

		bool initialized;

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			UpdateVolumes();
		}

		// this is done lazily when volumes are first updated, which happens in OnEnable.
		void Initialize()
		{
			initialized = true;
			GetVolumes(musicCategories, out musicCategoriesInitialVolumes);
			GetVolumes(environmentCategories, out environmentCategoriesInitialVolumes);
			GetVolumes(sfxCategories, out sfxCategoriesInitialVolumes);
			GetVolumes(voiceCategories, out voiceCategoriesInitialVolumes);
		}

		/// <summary>
		/// The output array matches the categories array index for index, which SetVolumes relies
		/// on.
		/// </summary>
		static void GetVolumes(string[] categories, out float[] volumes)
		{
			volumes = new float[categories.Length];
			for (int i = 0; i < categories.Length; i++)
			{
				volumes[i] = AudioController.GetCategoryVolume(categories[i]);
			}
		}

		static void SetVolumes(string[] categories, float volume, float[] initialVolumes)
		{
			for (int i = 0; i < categories.Length; i++)
			{
				// With a starting volume of 0.8 and a setting of 0.5, the category gets 0.4.
				// Scaling the snapshot rather than the current volume keeps repeated changes from
				// compounding.
				AudioController.SetCategoryVolume(categories[i], volume * initialVolumes[i]);
			}
		}
		
		void Update()
		{
			UpdateVolumes();
		}

		public void UpdateVolumes()
		{
			if (!initialized)
				Initialize();

			var music = Config_GameSDK.MusicVolume;
			if (lastMusicVolume != music)
			{
				SetVolumes(musicCategories, music, musicCategoriesInitialVolumes);
				lastMusicVolume = music;
			}

			var environment = Config_GameSDK.EnvironmentVolume;
			if (lastEnvironmentVolume != environment)
			{
				SetVolumes(environmentCategories, environment, environmentCategoriesInitialVolumes);
				lastEnvironmentVolume = environment;
			}
			
			var sfx = Config_GameSDK.SFXVolume;
			if (lastSfxVolume != sfx)
			{
				SetVolumes(sfxCategories, sfx, sfxCategoriesInitialVolumes);
				lastSfxVolume = sfx;
			}
			
			var voice = Config_GameSDK.VoiceVolume;
			if (lastVoiceVolume != voice)
			{
				SetVolumes(voiceCategories, voice, voiceCategoriesInitialVolumes);
				lastVoiceVolume = voice;
			}
		}
	}
}
