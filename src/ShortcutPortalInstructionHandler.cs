/*
 * Handles an instruction that moves the minifigure through a shortcut portal. The handler resolves
 * the selected-POI binding by name when it isn't injected and looks up the "PartnerPortal" binding
 * on the selected POI. It then sets the selected POI to the partner and places the figure at the
 * partner's "InPosition" child. The agent and character controller are off during the move and
 * come back after one yielded frame. Every error path logs and returns, and the finally block
 * turns any unset result into Failure.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;

public class ShortcutPortalInstructionHandler : AInstructionHandler
{
    [SerializeField]
    private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";
    [SerializeField]
    private string partnerPortalPoiBindingInjectName = "PartnerPortal";
    [Injected]
    private IBinding<PointOfInterest> selectedPointOfInterestBinding;

    /// <summary>
    /// Because the method is async void, the request keeps no result until the code after the yield
    /// sets Success.
    /// </summary>
    protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            // Resolves the binding lazily, only while no injected instance is present.
            if (selectedPointOfInterestBinding.IsNull())
            {
                selectedPointOfInterestBinding = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName);
            }

            if (!selectedPointOfInterestBinding.IsBound)
            {
                CSDebug.LogError("No Poi selected!", this);
                return;
            }

            // The partner binding is injected on the selected POI itself, not on this handler.
            var partnerPortalPoiBinding = Injection.Get<IBinding<PointOfInterest>>(selectedPointOfInterestBinding.Data, partnerPortalPoiBindingInjectName);

            if (partnerPortalPoiBinding.IsNull())
            {
                CSDebug.LogError("PartnerPortal binding not found!", this);
                return;
            }

            if (!partnerPortalPoiBinding.IsBound)
            {
                CSDebug.LogError("PartnerPortal not bound!", this);
                return;
            }

            (selectedPointOfInterestBinding as RootBinding<PointOfInterest>).SetImmediate(partnerPortalPoiBinding.Data);

            // Reads the target transform from the partner before the figure is moved.
            var partnerPortalOutPos = partnerPortalPoiBinding.Data.transform.Find("InPosition", true);

            var minifigureAnimatorUpdater = GameObject.FindObjectOfType<MinifigureAnimatorUpdater>();

            var navMeshAgent = minifigureAnimatorUpdater.GetComponent<NavMeshAgent>();
            var agentController = minifigureAnimatorUpdater.GetComponent<AFrictionCharacterController>();

            // Both components drive the figure's movement, so they are switched off while its
            // transform is set directly.
            navMeshAgent.enabled = false;
            agentController.enabled = false;

            minifigureAnimatorUpdater.transform.SetPositionAndRotation(partnerPortalOutPos.position, partnerPortalOutPos.rotation);

            // Waits a frame before re-enabling the agent and the controller.
            await Task.Yield();

            navMeshAgent.enabled = true;
            agentController.enabled = true;

            request.Result = CallResult.Success;
        }
        finally
        {
            if (request.Result == CallResult.None)
            {
                request.Result = CallResult.Failure;
            }
        }
    }
}
