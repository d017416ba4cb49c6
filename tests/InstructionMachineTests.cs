/*
 * Builds an instruction-sequencer scene from components, feeds it instruction blocks as CSV text
 * in two table layouts, runs a block and checks the effects: flags, a bool binding, world-space
 * labels and the ok value of each Ended event. Scene creates the machine, the binding and the
 * handlers, and records endings in ended; Csv wraps text as a provider source. Each test adds its
 * provider, activates the root, lets frames pass and then starts a block by name.
 */
using System.Collections.Generic;
using TelroDex;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using ZALVETIA.InstructionMachine.Airtable;
using ZALVETIA.InstructionMachine.Excel;

namespace Tests
{
    public class InstructionMachineTests : TestBase
    {
        // Excel layout: only a block's first row names it. "{1}"/"{2}" are Call's parameters.
        const string IntroCsv =
            "Block,Label,Instruction,Parameters\n" +
            "Intro,,AddFlags,seen | tutorial\n" +
            ",,Wait,0.1\n" +
            ",,Goto,AfterSkip\n" +
            ",,AddFlags,skipped\n" +
            ",AfterSkip,Call Greet,Alice | Bob\n" +
            ",,SetBool,true\n" +
            ",,WaitEvent,Go\n" +
            ",#,AddFlags,ignored\n" +
            "Greet,,AddFlags,greeted_{1} | {2}\n";

        InstructionMachine machine;
        /// <summary>
        /// One entry per Ended event, holding its ok value, so { true } means exactly one
        /// successful finish.
        /// </summary>
        readonly List<bool> ended = new List<bool>();

        /// <summary>The sequencer as a scene holds it: machine, a provider, the handlers and a bool binding.</summary>
        GameObject Scene(AInstructionBlockProvider provider = null)
        {
            var root = Root("Sequencer");
            machine = Add<InstructionMachine>(root);
            // Subscribed before any block runs, so no ending is missed.
            machine.Ended += (m, ok) => ended.Add(ok);
            Add<BoolRootBinding>(root, "_injectName", "TutorialShown");
            var handlers = Child(root, "Handlers");
            Add<AddFlagsInstructionHandler>(handlers, "_instructionName", "AddFlags");
            Add<WaitInstructionHandler>(handlers, "_instructionName", "Wait");
            Add<GotoInstructionHandler>(handlers, "_instructionName", "Goto");
            // _instructionName is the Instruction column text a handler answers; the row "Call
            // Greet" reaches this handler, with Greet as the block it runs.
            Add<CallInstructionHandler>(handlers, "_instructionName", "Call");
            // SetBool writes to the binding added above, found through its inject name.
            Add<BoolBindingInstructionHandler>(handlers, "_instructionName", "SetBool", "rootBindingName", "TutorialShown");
            Add<WaitEventInstructionHandler>(handlers, "_instructionName", "WaitEvent");
            return root;
        }

        static T Csv<T>(string name, string text) where T : AInstructionBlockProvider.CsvFileConfiguration, new()
        {
            var config = new T();
            // The asset's name becomes the source name, and the text goes into the configuration's
            // csv field.
            Set(config, "csv", new TextAsset(text) { name = name });
            return config;
        }

        [Fact] // J14
        public void ExcelBlockRunsFlagsWaitGotoCallBindingAndEvent()
        {
            var root = Scene();
            Add<ExcelInstructionBlockProvider>(Child(root, "Instructions"), "sources",
                new List<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel> { Csv<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel>("Tutorial", IntroCsv) });
            root.SetActive(true);
            Frames(2);

            // Intro adds two flags, waits 0.1, jumps over the "skipped" row to AfterSkip, calls
            // Greet with two parameters, sets the binding true and stops at WaitEvent Go.
            machine.ExecuteInstructionBlock("Intro");
            Frames(30);

            Assert.False(machine.Idle); // waiting for the event
            Assert.True(machine.HasFlag("seen") && machine.HasFlag("tutorial"));
            // Greet ran with {1} replaced by the first parameter and {2} by the second, and the |
            // split its row into two flags.
            Assert.True(machine.HasFlag("greeted_Alice") && machine.HasFlag("Bob"));
            Assert.False(machine.HasFlag("skipped"));
            Assert.True(root.GetComponent<BoolRootBinding>().Data);
            // No Ended yet, because the block is still parked on WaitEvent.
            Assert.Empty(ended);

            // The event comes from an animation state: its behaviour fires it as the animator enters the state.
            var callbacks = new StateMachineBehaviourCallbackConfiguration();
            Set(callbacks, "onStateEnter", true);
            var fire = ScriptableObject.CreateInstance<FireInstructionEventStateMachineBehaviour>();
            Set(fire, "eventName", "Go");
            Set(fire, "callbacks", callbacks);
            var animator = Child(root, "Door").AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                triggerTransitions = new Dictionary<string, string> { { "open", "Open" } },
                stateBehaviours = new Dictionary<string, StateMachineBehaviour[]> { { "Open", new StateMachineBehaviour[] { fire } } },
            };
            // The trigger moves the animator into Open, whose behaviour fires Go on state enter
            // and so releases the WaitEvent.
            animator.SetTrigger("open");
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 5));
            Assert.Equal(new[] { true }, ended);
            // The row labelled # has still not run after the block finished.
            Assert.False(machine.HasFlag("ignored"));
        }

        [Fact] // J50
        public void WorldUITextShowsSpeechLabelsAtPoints()
        {
            var root = Scene();
            var handlers = root.transform.Find("Handlers").gameObject;
            Add<WorldUITextInstructionHandler_Add>(handlers, "_instructionName", "AddWorldUIText");
            Add<WorldUITextInstructionHandler_Set>(handlers, "_instructionName", "SetWorldUIText");
            Add<WorldUITextInstructionHandler_Remove>(handlers, "_instructionName", "RemoveWorldUIText");
            var worldUI = Child(root, "WorldUI");
            Add<HierarchyServicesProvider>(worldUI);
            Add<WorldUIHandler>(worldUI);
            var guide = Child(root, "Guide");
            Add<PointOfInterest>(guide);
            var head = Child(guide, "Head");
            // The head sits 2 units above the guide, giving a label position distinct from the
            // guide's own.
            head.transform.localPosition = new Vector3(0, 2, 0);
            Add<PointOfInterest>(Child(root, "Shop"));
            Add<ExcelInstructionBlockProvider>(Child(root, "Instructions"), "sources",
                new List<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel> { Csv<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel>("Talk",
                    "Block,Label,Instruction,Parameters\n" +
                    "Talk,,AddWorldUIText,Hello | Guide\n,,AddWorldUIText,Look up | Guide\n,,AddWorldUIText,Welcome | Shop\n" +
                    ",,SetWorldUIText,Bye | Guide | Head\n,,RemoveWorldUIText,Shop\n") });
            root.SetActive(true);
            Frames(2);

            machine.ExecuteInstructionBlock("Talk");
            // Three labels are added, two on the guide and one on the shop, before the Set and
            // Remove rows run.
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 30));
            Frames(1);

            // Set replaced both of the guide's labels, at its head; the shop's label is removed.
            Assert.Equal(new[] { true }, ended);
            var label = Assert.Single(worldUI.GetComponentsInChildren<TMPro.TMP_Text>());
            Assert.Equal("Bye", label.text);
            // The label sits at the head's world position, the third parameter of the Set row.
            Assert.Equal(head.transform.position, label.transform.position);
        }

        [Fact]
        public void UnknownInstructionOrBlockEndsWithAnError()
        {
            // Airtable layout: every row names its block.
            var root = Scene();
            Add<AirtableInstructionBlockProvider>(Child(root, "Instructions"), "sources",
                new List<AInstructionBlockProvider.CsvFileConfiguration> { Csv<AInstructionBlockProvider.CsvFileConfiguration>("Broken",
                    "Block,Label,Instruction,Parameters\nBroken,,Dance,now\nBroken,,AddFlags,after\n") });
            root.SetActive(true);
            Frames(2);

            machine.ExecuteInstructionBlock("Broken");
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 5));

            // The unknown instruction ends the block with ok false, and the row after it never
            // runs.
            Assert.Equal(new[] { false }, ended);
            Assert.False(machine.HasFlag("after"));

            // A block that no source holds ends with an error too, and leaves the machine idle.
            machine.ExecuteInstructionBlock("Nowhere");
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 5));
            Assert.Equal(new[] { false, false }, ended);
        }
    }
}
