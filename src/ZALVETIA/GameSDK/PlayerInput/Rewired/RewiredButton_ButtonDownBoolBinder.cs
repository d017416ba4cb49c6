/*
 * Button variant that reflects the held state in a named bool RootBinding instead of clicking.
 * Controller press and pointer down set the binding to true; controller release and pointer up set
 * it to false.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine.EventSystems;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredButton_ButtonDownBoolBinder : RewiredButton, IPointerDownHandler, IPointerUpHandler
	{
		[Essentials.Injected]
		Essentials.RootBinding<bool> boolRootBinding;
		[UnityEngine.SerializeField]
		string boolRootBindingName;
		
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				GetService(out boolRootBinding, boolRootBindingName));
		}

		bool pointerDown;
		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			// Releases a pointer that is still held when the component is disabled, so the binding
			// does not stay true.
			if (pointerDown)
			{
				OnPointerUp(null);
			}
		}

		/// <summary>
		/// Does not call the base method, so controller input never invokes onClick here.
		/// </summary>
		protected override void _Pressed(bool autoPerformed)
		{
			boolRootBinding.SetImmediate(true);
		}

		protected override void _Released(bool autoPerformed)
		{
			boolRootBinding.SetImmediate(false);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			pointerDown = true;
			boolRootBinding.SetImmediate(true);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			pointerDown = false;
			boolRootBinding.SetImmediate(false);
		}
	}
}
