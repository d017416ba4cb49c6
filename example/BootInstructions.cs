// The boot scene's instruction machine with its block providers and handlers, each handler
// under the instruction name it is registered by, as the scene would hold them. The sequence CSVs are
// scene assets and not part of the scripts, so the providers start with empty source lists.
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using ZALVETIA.InstructionMachine.Airtable;
using ZALVETIA.InstructionMachine.Excel;
using TelroDex;
using TelroDex.Minigames;
using TelroDex.Unlockables;
using TelroDex.UnlockableContent.Rewards;
using static SceneData;

static class BootInstructions
{
    static readonly (Type handler, string instruction)[] Handlers =
    {
        (typeof(AddFlagsInstructionHandler), "AddFlags"), (typeof(RemoveFlagsInstructionHandler), "RemoveFlags"),
        (typeof(ClearFlagsInstructionHandler), "ClearFlags"), (typeof(SwitchFlagInstructionHandler), "SwitchFlag"),
        (typeof(WaitSwitchFlagInstructionHandler), "WaitSwitchFlag"), (typeof(WaitFlagsInstructionHandler), "WaitFlags"),
        (typeof(CallInstructionHandler), "Call"), (typeof(GotoInstructionHandler), "Goto"), (typeof(EndBlockInstructionHandler), "EndBlock"),
        (typeof(WaitInstructionHandler), "Wait"), (typeof(WaitEventInstructionHandler), "WaitEvent"),
        (typeof(WaitSwitchEventInstructionHandler), "WaitSwitchEvent"), (typeof(ValueSwitchInstructionHandler), "ValueSwitch"),
        (typeof(RandomSwitchInstructionHandler), "RandomSwitch"), (typeof(SetLayerStateInstructionHandler), "SetLayerState"),
        (typeof(WaitLayerStateSetInstructionHandler), "WaitLayerStateSet"),
        (typeof(EnterInterruptContextInstructionHandler), "EnterInterruptContext"),
        (typeof(ExitInterruptContextInstructionHandler), "ExitInterruptContext"),
        (typeof(HierarchyInstructionHandler), "ShowChildren"),
        (typeof(InventoryItemCheckSwitchInstructionHandler), "InventoryItemCheckSwitch"),
        (typeof(InventoryCanUnlockRewardSwitchInstructionHandler), "InventoryCanUnlockRewardSwitch"),
        (typeof(WorldUITextInstructionHandler_Add), "AddWorldUIText"), (typeof(WorldUITextInstructionHandler_Set), "SetWorldUIText"),
        (typeof(WorldUITextInstructionHandler_Remove), "RemoveWorldUIText"), (typeof(WorldUITextInstructionHandler_Clear), "ClearWorldUIText"),
        // The game's own handlers of points of interest, the player, minigames, rewards, skills, timelines and scenes.
        (typeof(CheckHighlightedPOISilentSkillInstructionHandler), "CheckHighlightedPOISilentSkill"),
        (typeof(CheckSkillChargeForkInstructionHandler), "CheckSkillChargeFork"),
        (typeof(ConstructionSpotLoadConstructionInstructionHandler), "ConstructionSpotLoadConstruction"),
        (typeof(ControlCurrentPOIStateLoopInstructionHandler), "ControlCurrentPOIStateLoop"),
        (typeof(EvaluateConstructionSpotFlagInstructionHandler), "EvaluateConstructionSpotFlag"),
        (typeof(GameCollectionValueInstructionHandler), "GameCollectionValue"),
        (typeof(LerpPlayerPositionToPointOfInterestInstructionHandler), "LerpPlayerPositionToPointOfInterest"),
        (typeof(LerpPlayerRotationToPointOfInterestInstructionHandler), "LerpPlayerRotationToPointOfInterest"),
        (typeof(LerpPlayerTransformToPointOfInterestInstructionHandler), "LerpPlayerTransformToPointOfInterest"),
        (typeof(LogInstructionHandler), "Log"), (typeof(MinigameInstructionHandler), "Minigame"),
        (typeof(Minigame_MoveBlock_InstructionHandler), "MoveBlock"),
        (typeof(MovePlayerToPointOfInterestInstructionHandler), "MovePlayerToPointOfInterest"),
        (typeof(ParentPlayerToPointOfInterestInstructionHandler), "ParentPlayerToPointOfInterest"),
        (typeof(ParentPoiToPointOfInterestInstructionHandler), "ParentPoiToPointOfInterest"),
        (typeof(PauseTimelineInstructionHandler), "PauseTimeline"),
        (typeof(PlayAnimationInstructionHandler), "PlayAnimation"),
        (typeof(PlayTimelineInstructionHandler), "PlayTimeline"),
        (typeof(PoiBoolBindingValueSetterInstructionHandler), "PoiBoolBindingValueSetter"),
        (typeof(PoiFloatBindingValueForkInstructionHandler), "PoiFloatBindingValueFork"),
        (typeof(PoiFloatBindingValueSetterInstructionHandler), "PoiFloatBindingValueSetter"),
        (typeof(PoiIntBindingValueSetterInstructionHandler), "PoiIntBindingValueSetter"),
        (typeof(ProgressingInteractionMinigameValueForkInstructionHandler), "ProgressingInteractionMinigameValueFork"),
        (typeof(RailGrindInstructionHandler), "RailGrind"),
        (typeof(ResumeTimelineInstructionHandler), "ResumeTimeline"),
        (typeof(RewardForkInstructionHandler), "RewardFork"), (typeof(RewardInstructionHandler), "Reward"),
        (typeof(SetAnimatorParameterInstructionHandler), "SetAnimatorParameter"),
        (typeof(SetPOILookAtTargetInstructionHandler), "SetPOILookAtTarget"),
        (typeof(SetSkillInstructionHandler), "SetSkill"),
        (typeof(SetWorldBindingInstructionHandler), "SetWorldBinding"),
        (typeof(ShortcutPortalInstructionHandler), "ShortcutPortal"),
        (typeof(StopTimelineInstructionHandler), "StopTimeline"),
        (typeof(SwitchSandboxModeActiveInstructionHandler), "SwitchSandboxModeActive"),
        (typeof(TeleportPlayerToPointOfInterestInstructionHandler), "TeleportPlayer"),
        (typeof(TeleportPoiToPointOfInterestInstructionHandler), "TeleportPoiToPointOfInterest"),
        (typeof(TextInstructionHandler), "Text"),
        (typeof(UnparentPlayerFromPointOfInterestInstructionHandler), "UnparentPlayerFromPointOfInterest"),
        (typeof(UnparentPoiFromPointOfInterestInstructionHandler), "UnparentPoiFromPointOfInterest"),
        (typeof(WaitForMatchIntersectionEqualsMaskInstructionHandler), "WaitForMatchIntersectionEqualsMask"),
        (typeof(WaitForTimelineFinishInstructionHandler), "WaitForTimelineFinish"),
        (typeof(WalkPlayerTowardsPointOfInterestInstructionHandler), "WalkPlayerTowardsPointOfInterest"),
    };

    public static void Build()
    {
        var root = new GameObject("InstructionMachine");
        root.SetActive(false);
        // The machine and its handlers are found from anywhere, so world scenes' unlockables and points play on it.
        root.AddComponent<HierarchyServicesProvider>();
        root.AddComponent<InstructionMachine>();
        Set(root.AddComponent<ExcelInstructionBlockProvider>(), "sources", new List<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel>());
        Set(root.AddComponent<AirtableInstructionBlockProvider>(), "sources", new List<AInstructionBlockProvider.CsvFileConfiguration>());
        var handlers = Child(root, "Handlers");
        foreach (var (handler, instruction) in Handlers)
        {
            Set(handlers.AddComponent(handler), "_instructionName", instruction);
        }
        // The text a Text line shows, bound by its own name.
        Set(Child(root, "InstructionText").AddComponent<StringRootBinding>(), "_injectName", "InstructionText");
        Set(handlers.GetComponent<TextInstructionHandler>(), "textBindingName", "InstructionText");
        foreach (var spotHandler in new[] { typeof(ConstructionSpotLoadConstructionInstructionHandler), typeof(EvaluateConstructionSpotFlagInstructionHandler),
            typeof(SwitchSandboxModeActiveInstructionHandler), typeof(WaitForMatchIntersectionEqualsMaskInstructionHandler) })
        {
            Set(handlers.GetComponent(spotHandler), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        }
        // The speech labels of the points, found by the WorldUIText handlers from anywhere.
        var worldUI = Child(root, "WorldUI");
        worldUI.AddComponent<HierarchyServicesProvider>();
        worldUI.AddComponent<WorldUIHandler>();
        root.SetActive(true);
    }
}
