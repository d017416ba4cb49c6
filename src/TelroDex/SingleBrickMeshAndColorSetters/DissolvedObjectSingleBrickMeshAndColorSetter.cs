/*
 * Drives one brick's mesh and effect materials, including a dissolve amount read from a named
 * float binding. Awake waits for the sub-mesh type cacher and the binding, then builds a
 * MaterialSetter with two property setters: the tint and the dissolve amount. LateUpdate retries
 * that construction until the binding exists. After that it pushes the mesh whenever the reference
 * changes. It also hands over instance values (color id and keyword bits) and property values
 * (dissolve amount), and MaterialSetter rebuilds or updates the materials only when these differ
 * from the last frame.
 */
using System.Collections;
using TelroDex.SingleBrickMaterialSetters;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    [ExecuteAlways]
    public class DissolvedObjectSingleBrickMeshAndColorSetter : InitializationBehaviour, ISingleBrickMeshAndColorSetterTag
    {
        [SerializeField]
        private Mesh mesh = default;

        [SerializeField]
        private BrickColorConfiguration brickColorConfiguration = default;

        [SerializeField]
        private string dissolveAmountBindingName = "DissolveAmount";

        [Injected]
        private BrickSubMeshTypeCacher brickSubMeshTypeCacher = default;

        [Injected]
        private IBinding<float> dissolveAmountBinding = default;

        private readonly TintColorSetter tintColorSetter = new TintColorSetter();

        /// <summary>
        /// Slot 0 holds the color id and slot 1 the keyword bits. The array length also sizes the
        /// instance history.
        /// </summary>
        private readonly float[] instanceValues = new float[2];

        /// <summary>
        /// Holds the dissolve amount, so a change in it alone reapplies the property setters
        /// without rebuilding materials.
        /// </summary>
        private readonly float[] propertyValues = new float[1];

        private MeshHistory meshHistory = null;
        private MeshFilterMeshSetter meshFilterMeshSetter = null;
        private MaterialSetter materialSetter = null;
        private IShaderKeywordFloatProvider shaderKeywordFloatProvider = null;


        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),

                GetService(out brickSubMeshTypeCacher),
                GetService(out dissolveAmountBinding, dissolveAmountBindingName)
            );

            TryCreateMaterialSetter();
        }

        /// <summary>
        /// Runs the per-frame update at once, so a changed service takes effect before the next
        /// LateUpdate.
        /// </summary>
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            LateUpdate();
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            // Uses the null-conditional because the setter is only built once the binding has been
            // found.
            materialSetter?.DestroyMaterials();
        }

        private bool TryCreateMaterialSetter()
        {
            // Without the binding, neither the keyword provider nor the dissolve setter can work,
            // so construction is deferred. LateUpdate calls this again on each frame until it
            // succeeds.
            if (dissolveAmountBinding == null) return false;

            meshHistory = new MeshHistory();
            meshFilterMeshSetter = new MeshFilterMeshSetter(gameObject);

            shaderKeywordFloatProvider = new DissolvedObjectAdditionalShaderKeywordFloatProvider(transform,
                dissolveAmountBinding);

            materialSetter = new MaterialSetter(new IPropertySetter[]
                {
                    tintColorSetter,
                    new FloatBindingPropertySetter(dissolveAmountBinding, MaterialPropertySetter.SetDissolveAmount)
                },
                brickSubMeshTypeCacher,
                gameObject,
                shaderKeywordFloatProvider,
                new MaterialHistory(instanceValues.Length),
                new MaterialHistory(propertyValues.Length));

            return true;
        }

        private void LateUpdate()
        {
            // Builds the setter lazily and returns quietly on every frame until the binding is
            // available.
            if (materialSetter == null && !TryCreateMaterialSetter()) return;

            if (mesh == null || brickColorConfiguration == null)
            {
                return;
            }

            // Reassigns the mesh filter only when a different mesh reference is assigned.
            if (meshHistory.Update(mesh))
            {
                meshFilterMeshSetter.Set(mesh);
            }

            tintColorSetter.color = brickColorConfiguration.Color;
            instanceValues[0] = brickColorConfiguration.LegoId;
            // The enum is cast to int and stored as a float. This makes any keyword change, such
            // as the dissolve bit turning on, count as an instance change, and the materials are
            // rebuilt.
            instanceValues[1] = (int) shaderKeywordFloatProvider.Get();
            propertyValues[0] = dissolveAmountBinding.Data;

            materialSetter.UpdateInstanceAndProperties(instanceValues, propertyValues, brickColorConfiguration);
        }
    }
}
