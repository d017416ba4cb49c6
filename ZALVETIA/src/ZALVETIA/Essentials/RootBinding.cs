
using ZALVETIA.Essentials;


namespace ZALVETIA.Essentials
{
	/// <summary>
	/// Use this to setup a Root Binding and connect the binding with UI and/or TypedContent Conainers an DataConatiners.<para/>
	/// Use 'Set(Data)' when your data is not updated regularly or 'UpdateBinding()' for ongoing updates.<para/>
	/// If you are using Static Methods to update your Binding, use 'UpdateDataImmediate' to get imidiate visual feedback or use 'UpdateBinding' to get an one-frame delayate e.g. when you have multiple properties updating at the same time for more resource friendliness.<para/>
	/// </summary>
	public class RootBinding<TData> : Binding<TData>, IRootBinding
	{
		/// <summary>
		/// Holds the value pushed in by Set, SetImmediate or SetData. GetData just returns it.
		/// </summary>
		protected TData _data;

		protected override TData GetData()
		{
			return _data;
		}

		public virtual void Set(TData data)
		{
			_data = data;

            using (TordeRelProfiling.Profile("RootBinding.Set"))
            {
                UpdateBinding();
            }
        }

		public virtual void SetImmediate(TData data)
		{
			_data = data;

            using (TordeRelProfiling.Profile("RootBinding.SetImmediate"))
            {
                UpdateBindingImmediate();
            }
        }

        public virtual void SetData(object data)
        {
            // A non-null value whose type is not assignable to TData is ignored. Nothing is stored
            // and no update runs.
            if (!data.IsNull() && !typeof(TData).IsAssignableFrom(data.GetType()))
                return;

            _data = (TData)data;

            using (TordeRelProfiling.Profile("RootBinding.SetData"))
            {
                UpdateBindingImmediate();
            }
        }
    }
}
