/*
 * UI components that read and drive the ConsistentServicesStepper singleton. Visibility toggles
 * follow its simulation state or its speed, buttons set its speed and its debug pause and step
 * flags, and a text shows its step counter. The state visibility refreshes when the stepper's
 * CurrentSimulationState setter calls SetChanged, while the speed visibility polls in Update. The
 * stepper's FixedUpdate reads the debug flags, so a step request advances one step and then leaves
 * debugPause set.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// Shows its target only in the listed simulation states and refreshes whenever the stepper
    /// calls SetChanged.
    /// </summary>
    public class ConsistentServicesStepperStateVisibility : Visibility<ConsistentServicesStepper>
    {
        [SerializeField]
        private List<ConsistentServicesStepper.SimulationState> visibleOn;

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            SetVisible(visibleOn.Contains(Source.CurrentSimulationState));
        }
    }

    public class ConsistentServicesStepper_SimulationSpeedButton : CSButton
    {
        [SerializeField]
        private float speed = 1f;

        protected override void OnClicked()
        {
            // FixedUpdate adds this value to its accumulator each frame, so 2 runs two steps per
            // fixed update and 0.5 runs one step every second fixed update.
            ConsistentServicesStepper.instance.Speed = speed;
        }
    }

    /// <summary>
    /// Polls Speed each frame because Speed changes raise no event.
    /// </summary>
    public class ConsistentServicesStepper_SimulationSpeedVisibility : Visibility
    {
        [SerializeField]
        private List<float> visibleOn;

        private ConsistentServicesStepper stepper;

        private float lastSpeed = -1;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            if (stepper == null)
                stepper = ConsistentServicesStepper.instance;

            // -1 forces a visibility refresh on the first Update after enable.
            lastSpeed = -1;
        }

        private void Update()
        {
            // Exact float comparison, so entries in visibleOn must match the button speeds
            // exactly.
            if (stepper.Speed == lastSpeed)
                return;

            lastSpeed = stepper.Speed;

            SetVisible(visibleOn.Contains(lastSpeed));
        }
    }

    public class ConsistentServicesStepperDebugPauseButton : CSButton<ConsistentServicesStepper>
    {
        protected override void OnClicked()
        {
            // Turning this off resumes normal accumulation unless a debug step is pending, because
            // FixedUpdate sets debugPause again whenever debugStep is true.
            Source.debugPause = !Source.debugPause;
        }
    }

    public class ConsistentServicesStepperDebugStepButton : CSButton<ConsistentServicesStepper>
    {
        protected override void OnClicked()
        {
            // The next FixedUpdate that gets past the delay check consumes this flag: it adds
            // exactly one step of time, whatever the speed, and sets debugPause.
            Source.debugStep = true;
        }
    }

    public partial class ConsistentServicesStepperStepText : UIText<ConsistentServicesStepper>, IConsistentService
    {
        public int Order => 0;

        /// <summary>
        /// All three callbacks are null, so the stepper's ?.Invoke calls skip this service during
        /// initialization and every step.
        /// </summary>
        public System.Action InitializeSimulation => null;

        public System.Action BeforePhysics2D => null;

        public System.Action UpdateConsistent => null;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            ConsistentServicesStepper.RegisterConsistentService(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            ConsistentServicesStepper.UnRegisterConsistentService(this);
        }

        protected override string GetText()
        {
            return ConsistentServicesStepper.Step.ToString();
        }
    }
}
