/*
 * Keeps a named RootBinding<T> and one keyed primitive in the profile store in step, in both
 * directions. Awake resolves the binding and the CSPrimitivesProfile service, then picks the game
 * or global store. Each enable copies the stored value into the binding, using defaultValue when
 * the key is missing or the read throws, and then subscribes to both change events. From then on,
 * a binding change writes to storage, and a storage change for this key reloads. Subclasses supply
 * the typed get and set delegates.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using DataProfile.ProtoBufModel;
using System;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
	public abstract class APersistentPrimitiveBindingValue<T> : InitializationBehaviour
		where T : struct
	{
		public enum DataStorageType
		{
			Game,
			Global
		}

		[SerializeField]
		private DataStorageType dataStorage;
		[SerializeField]
		private T defaultValue;

		[SerializeField]
		protected string dataKeyName;
		[SerializeField]
		protected Transform dataKeyTransformNamePostFix;

		[Injected]
		private RootBinding<T> valueBinding;
		[SerializeField]
		private string valueBindingName;

		[Injected]
		private CSPrimitivesProfile profile;
		protected SerializedPrimitives Storage;
		protected delegate bool GetValue(string key, out T value);
		
		protected abstract GetValue GetSerializedValue { get; }
		protected abstract Action<string, T> SetSerializedValue { get; }

		protected string _dataKey;
		/// <summary>
		/// The key is built once and cached while it is non-blank. For example, "Volume" with a
		/// postfix transform named "Slider" gives "Volume_Slider". Later changes to the fields or
		/// to the transform's name are not picked up.
		/// </summary>
		protected virtual string DataKey
		{
			get
			{
				if(string.IsNullOrWhiteSpace(_dataKey))
				{
					_dataKey = dataKeyTransformNamePostFix == null ? dataKeyName : dataKeyName + "_" + dataKeyTransformNamePostFix.name;
				}
				return _dataKey;
			}
		}


		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out valueBinding, valueBindingName),
				GetService<CSPrimitivesProfile>(out profile)
			);

			// This can only run after WaitAll, because profile is assigned by GetService.
			Storage = dataStorage == DataStorageType.Game ? profile.GamePrimitives : profile.GlobalPrimitives;
		}
		
		public T BoundValue
		{
			get
			{
				return valueBinding.IsBound ? valueBinding.Data : defaultValue;
			}
		}


		/// <summary>
		/// Guards against subscribing or unsubscribing twice, so each Register and UnRegister pair
		/// stays balanced.
		/// </summary>
		private bool callbacksRegistered;
		private void RegisterChangedHandler()
		{
			if(callbacksRegistered)
				return;
			callbacksRegistered = true;
			Storage.ValueChanged += Storage_ValueChanged;
			valueBinding.OnDataChanged += ValueBinding_OnDataChanged;
		}

		private void UnRegisterChangedHandler()
		{
			if(!callbacksRegistered)
				return;
			callbacksRegistered = false;
			Storage.ValueChanged -= Storage_ValueChanged;
			valueBinding.OnDataChanged -= ValueBinding_OnDataChanged;
		}

		private void Storage_ValueChanged(string key)
		{
			if(key != DataKey)
				return;
			UpdateValueFromProfile();
		}

		private void ValueBinding_OnDataChanged(bool v)
		{
			// Changes on an unbound binding are ignored, so losing the binding does not write
			// defaultValue into storage.
			if(!valueBinding.IsBound)
				return;
			WriteValueToProfile();
		}



		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			UpdateValueFromProfile();
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			UnRegisterChangedHandler();
		}

		private void UpdateValueFromProfile()
		{
			try
			{
				// Unsubscribe first so SetImmediate does not raise OnDataChanged and write the
				// value straight back to storage.
				UnRegisterChangedHandler();
				if(!GetSerializedValue.Invoke(DataKey, out T value))
				{
					valueBinding.SetImmediate(defaultValue);
					return;
				}
				valueBinding.SetImmediate(value);
			}
			catch(Exception)
			{
				valueBinding.SetImmediate(defaultValue);
			}
			finally
			{
				// Runs even after a failure, and on enable this is the first subscription.
				RegisterChangedHandler();
			}
		}

		private void WriteValueToProfile()
		{
			try
			{
				// Unsubscribing first keeps the store's ValueChanged for this key from reloading
				// the value just written.
				UnRegisterChangedHandler();
				SetSerializedValue.Invoke(DataKey, BoundValue);
			}
			finally
			{
				RegisterChangedHandler();
			}
		}

	}
}
