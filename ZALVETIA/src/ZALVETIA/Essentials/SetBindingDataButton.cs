/*
 * Copies the data bound in Source into the root binding Source2 when clicked. An unbound Source is
 * ignored unless allowSetToDefault is on.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class SetBindingDataButton<T>: CSButton<IBinding<T>, RootBinding<T>>
	{
		[SerializeField, Tooltip("When false the click is ignored when Source2 would be set to null (when Source is not bound)")]
		bool allowSetToDefault;

		[SerializeField, Tooltip("When true Source2 will be set to default when the same Data is bound to Source and Source2 (this is not affected by \"allowSetToNull\")")]
		bool unsetBySelf;

		protected override void OnClicked()
		{
			if(this.allowSetToDefault || this.Source.IsBound)
			{
				// With unsetBySelf, clicking while both already hold equal data writes default(T)
				// instead, so repeated clicks alternate between setting and clearing.
				this.Source2.SetImmediate(this.unsetBySelf && System.Collections.Generic.EqualityComparer<T>.Default.Equals(this.Source.Data, this.Source2.Data) ? default(T) : this.Source.Data);
			}
		}
	}
}
