/*
 * A Unity component, active in edit and play mode, that drives one object's mesh and materials. It
 * assigns the serialized mesh to the MeshFilter, and each LateUpdate pushes the configured color
 * and two float bindings into its materials. Services are injected in AwakeEx. The material setter
 * is built once both bindings exist, and LateUpdate keeps retrying until then. Each frame fills
 * two reused float arrays with instance and property values and hands them, with the
 * configuration, to MaterialSetter, whose histories are sized from those arrays.
 */
using System.Collections;
using TelroDex.SingleBrickMaterialSetters;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    /// <summary>
    /// ExecuteAlways makes LateUpdate run in the editor as well, so mesh and material values are
    /// applied outside play mode too.
    /// </summary>
    [ExecuteAlways]
    public class DimensionMaskedObjectSingleBrickMeshAndColorSetter : InitializationBehaviour, ISingleBrickMeshAndColorSetterTag
    {
        [SerializeField]
        Mesh mesh;
        [SerializeField]
        BrickColorConfiguration brickColorConfiguration;

        [Injected]
        BrickSubMeshTypeCacher brickSubMeshTypeCacher;
        [Injected]
        IBinding<float> appearAmountBinding;
        [Injected]
        IBinding<float> materializeAmountBinding;
        
        /// <summary>
        /// The names used to look up the two float bindings; changing them changes which services
        /// are injected.
        /// </summary>
        [SerializeField]
        string appearAmountBindingName = "AppearAmount";
        [SerializeField]
        string materializeAmountBindingName = "MaterializeAmount";

        readonly TintColorSetter tintColorSetter = new TintColorSetter();

        /// <summary>
        /// The array lengths fix the MaterialHistory sizes, so adding a value means growing the
        /// array and adding its write in LateUpdate together.
        /// </summary>
        readonly float[] instanceValues = new float[2];
        readonly float[] propertyValues = new float[2];

        MeshHistory meshHistory;
        MeshFilterMeshSetter meshFilterMeshSetter;
        
        MaterialSetter materialSetter;

        IShaderKeywordFloatProvider shaderKeywordFloatProvider;
        
        protected override IEnumerable AwakeEx()
        {
            // Waits for the base initialization and all three service lookups to finish before it
            // tries to build the material setter.
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brickSubMeshTypeCacher, null, false, true, false),
                GetService(out appearAmountBinding, appearAmountBindingName, false, true, true),
                GetService(out materializeAmountBinding, materializeAmountBindingName, false, true, true)
            );

            TryCreateMaterialSetter();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            // Runs the update at once, so a changed service takes effect without waiting for the
            // next frame.
            LateUpdate();
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();

            // Materials made by the setter are destroyed together with the component; the setter
            // is null if it was never built.
            materialSetter?.DestroyMaterials();
        }

        bool TryCreateMaterialSetter()
        {
            // Returns false while a binding is still missing; a new mesh history forces the next
            // LateUpdate to assign the mesh again.
            if (appearAmountBinding == null || materializeAmountBinding == null)
            {
                return false;
            }
            meshHistory = new MeshHistory();
            meshFilterMeshSetter = new MeshFilterMeshSetter(gameObject);

            shaderKeywordFloatProvider = new DimensionMaskedObjectAdditionalShaderKeywordFloatProvider(transform, materializeAmountBinding);
            IPropertySetter[] propertySetters = {
                tintColorSetter,
                new FloatBindingPropertySetter(appearAmountBinding, MaterialPropertySetter.SetAppearAmount),
                new FloatBindingPropertySetter(materializeAmountBinding, MaterialPropertySetter.SetMaterializeAmount)
            };
            // The histories are sized from the two arrays so they match what
            // UpdateInstanceAndProperties receives.
            materialSetter = new MaterialSetter(propertySetters, brickSubMeshTypeCacher, gameObject, shaderKeywordFloatProvider, new MaterialHistory(instanceValues.Length), new MaterialHistory(propertyValues.Length));
            return true;
        }
        
        void LateUpdate()
        {
            // Because of short-circuiting, TryCreateMaterialSetter is only called while the setter
            // is still missing.
            if (materialSetter == null && TryCreateMaterialSetter() == false)
            {
                return;
            }
            
            // Without a mesh or a configuration, nothing is written this frame, and the current
            // mesh and materials stay as they are.
            if (mesh == null || brickColorConfiguration == null)
            {
                return;
            }
            
            // The assignment is gated on meshHistory.Update, so the filter is not written every
            // frame.
            if (meshHistory.Update(mesh))
            {
                meshFilterMeshSetter.Set(mesh);
            }
            
            tintColorSetter.color = brickColorConfiguration.Color;
            instanceValues[0] = brickColorConfiguration.LegoId;
            // The cast truncates the provider's value toward zero before it is stored as a float,
            // so 1.7 becomes 1.
            instanceValues[1] = (int) shaderKeywordFloatProvider.Get();
            propertyValues[0] = appearAmountBinding.Data;
            propertyValues[1] = materializeAmountBinding.Data;
            // Both arrays are reused every frame, so the values written above travel without new
            // allocations.
            materialSetter.UpdateInstanceAndProperties(instanceValues, propertyValues, brickColorConfiguration);
        }
    }
}
