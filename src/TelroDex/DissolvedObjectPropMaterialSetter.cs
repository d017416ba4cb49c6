/*
 * Keeps a renderer's materials in step with a bound dissolve amount. Once the cacher and binding
 * services resolve, it builds its helpers. Each LateUpdate then compares the keyword value from
 * the provider and the raw dissolve amount with the values seen last time. A keyword change
 * recreates the per-object material copies and applies the properties again. A change in the
 * amount alone only rewrites the dissolve property on the current materials. Materials made here
 * are destroyed when the object is destroyed.
 */
namespace TelroDex
{
	public class DissolvedObjectPropMaterialSetter : ZALVETIA.Essentials.InitializationBehaviour
	{
		[UnityEngine.SerializeField] string dissolveAmountBindingName = "DissolveAmount";
		UnityEngine.MeshRenderer meshRenderer;

		/// <summary>
		/// One-element buffers reused every frame as the input to the two histories, so no array is
		/// allocated per frame.
		/// </summary>
		readonly float[] instanceValues = new float[1];
		readonly float[] propertyValues = new float[1];

		[ZALVETIA.Essentials.Injected]
		BrickSubMeshTypeCacher brickSubMeshTypeCacher;

		[ZALVETIA.Essentials.Injected]
		ZALVETIA.Essentials.IBinding<float> dissolveAmountBinding;

		SingleBrickMeshAndColorSetters.MaterialHistory instanceHistory;
		SingleBrickMeshAndColorSetters.MaterialHistory propertyHistory;
		AdditionalShaderKeywordFloatMaterialCreator materialCreator;
		SingleBrickMaterialSetters.IShaderKeywordFloatProvider shaderKeywordFloatProvider;
		SingleBrickMaterialSetters.IPropertySetter[] propertySetters;

		protected override System.Collections.IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out brickSubMeshTypeCacher),
				GetService(out dissolveAmountBinding, dissolveAmountBindingName));

			// The result is ignored here because LateUpdate retries until both services exist.
			TryCreateHelpers();
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			// Runs the frame check at once, so a changed service takes effect without waiting for
			// the next LateUpdate.
			LateUpdate();
		}

		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
			materialCreator?.DestroyMaterials();
		}

		bool TryCreateHelpers()
		{
			if (brickSubMeshTypeCacher == null || dissolveAmountBinding == null)
			{
				return false;
			}

			meshRenderer = GetComponent<UnityEngine.MeshRenderer>();
			instanceHistory = new SingleBrickMeshAndColorSetters.MaterialHistory(instanceValues.Length);
			propertyHistory = new SingleBrickMeshAndColorSetters.MaterialHistory(propertyValues.Length);
			shaderKeywordFloatProvider = new SingleBrickMaterialSetters.DissolvedObjectAdditionalShaderKeywordFloatProvider(transform, dissolveAmountBinding);
			var submeshTypeProvider = SingleBrickMeshAndColorSetters.ModeSubMeshTypeProviderProvider.GetSubMeshTypeProvider(brickSubMeshTypeCacher);

			materialCreator = new AdditionalShaderKeywordFloatMaterialCreator(submeshTypeProvider, meshRenderer.sharedMaterials, gameObject);

			propertySetters = new SingleBrickMaterialSetters.IPropertySetter[]
			{
				new SingleBrickMaterialSetters.FloatBindingPropertySetter(dissolveAmountBinding, MaterialPropertySetter.SetDissolveAmount),
			};

			return true;
		}

		void LateUpdate()
		{
			// instanceHistory also serves as the "helpers built" flag, because TryCreateHelpers
			// sets it only after both services are present.
			if (instanceHistory == null && !TryCreateHelpers())
			{
				return;
			}

			instanceValues[0] = (int)shaderKeywordFloatProvider.Get();
			propertyValues[0] = dissolveAmountBinding.Data;

			var additionalShaderKeywordFloat = shaderKeywordFloatProvider.Get();

			// Materials are recreated before UpdateProperties so the new copies get the current
			// amount. If both histories change in one frame, the properties are written twice.
			if (instanceHistory.Update(instanceValues))
			{
				CreateMaterials(additionalShaderKeywordFloat);
				UpdateProperties();
			}

			if (propertyHistory.Update(propertyValues))
			{
				UpdateProperties();
			}
		}

		void CreateMaterials(ShaderKeywordFloat additionalShaderKeywordFloat)
		{
			// Old copies are destroyed before new ones are made, so each keyword change leaves
			// only one set alive.
			materialCreator.DestroyMaterials();
			materialCreator.CreateMaterials(additionalShaderKeywordFloat);
			meshRenderer.materials = materialCreator.Materials;
		}

		void UpdateProperties()
		{
			// Every setter is applied to every material slot: with the single dissolve setter and
			// three slots, that is three writes.
			foreach (var material in materialCreator.Materials)
			{
				foreach (var propertySetter in propertySetters)
				{
					propertySetter.Set(material);
				}
			}
		}
	}
}
