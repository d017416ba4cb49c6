/*
 * Tests the progression features end to end in a hosted scene: rewards that unlock sequences, a
 * wardrobe paid for with inventory coins, charged skills, sliding-block minigame state,
 * point-of-interest states, timelines and texts, tile ids and a localization browsing tool. Boot
 * builds the profile services with the reward, minigame, minifigure and world sections and waits
 * until they have loaded. SaveAndRestart saves, resets the host and boots again, so later
 * assertions read only what the file kept. Most tests build their scene as an inactive child of
 * the boot root, set private fields by name through Set and Add, then activate it and pump frames
 * before asserting.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelroDex;
using TelroDex.Inventories;
using TelroDex.LocalizationTest;
using TelroDex.Minigames;
using TelroDex.Skills;
using TelroDex.Unlockables;
using TelroDex.Wardrobe;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using ZALVETIA.InstructionMachine;
using ZALVETIA.InstructionMachine.Excel;

namespace Tests
{
    public class ProgressionTests : TestBase
    {
        /// <summary>
        /// These fields are reassigned by every Boot, so after SaveAndRestart they refer to the new
        /// components and not to the ones torn down.
        /// </summary>
        ProfilesHandler profiles;
        RewardProfile rewards;
        MinigamesProfile minigamesProfile;
        MinifigureProfile minifigureProfile;

        /// <summary>The boot scene's profile services with the progression's profile sections.</summary>
        GameObject Boot()
        {
            var root = Root("Boot");
            profiles = ProfileServices(root);
            var sections = Child(root, "Progression");
            rewards = Add<RewardProfile>(sections);
            minigamesProfile = Add<MinigamesProfile>(sections);
            minifigureProfile = Add<MinifigureProfile>(sections);
            // The world section starts with an empty list; Castle replaces it when a test needs a
            // world.
            Add<WorldProfile>(sections, "worlds", new List<World>());
            root.SetActive(true);
            // The wait also covers SerializedMinifigure, because the wardrobe and minifigure tests
            // read it right after booting.
            Assert.True(UnityHost.RunUntil(() => profiles.ProfileState == ProfilesHandler.State.Loaded && minifigureProfile.SerializedMinifigure != null, 100));
            return root;
        }

        void SaveAndRestart()
        {
            Assert.True(profiles.SaveProfile());
            // The test waits for Loaded after saving before the host is reset, so the write is not
            // interrupted.
            Assert.True(UnityHost.RunUntil(() => profiles.ProfileState == ProfilesHandler.State.Loaded, 100));
            UnityHost.Reset();
            Boot();
        }

        /// <summary>
        /// Fields are passed as alternating names and values, so their count must be even. For
        /// example, ("_id", "Cap", "_configuration", capConfig) sets two fields.
        /// </summary>
        static T Asset<T>(params object[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            for (int i = 0; i < fields.Length; i += 2)
                Set(asset, (string)fields[i], fields[i + 1]);
            return asset;
        }

        /// <summary>
        /// Builds an instruction machine whose only block source is the given CSV, plus one handler
        /// component for each (type, instruction name) pair. The CSV starts with a header row, and
        /// its second line starts with the block name.
        /// </summary>
        internal static GameObject Sequencer(GameObject parent, string csv, params (System.Type handler, string name)[] handlers)
        {
            var go = Child(parent, "Sequencer");
            go.AddComponent<InstructionMachine>();
            var source = new ExcelInstructionBlockProvider.CsvFileConfiguration_Excel();
            // Providers cache their sources by name, so each test names its file after its block.
            Set(source, "csv", new TextAsset(csv) { name = csv.Split('\n')[1].Split(',')[0] });
            Add<ExcelInstructionBlockProvider>(go, "sources", new List<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel> { source });
            foreach (var (handler, name) in handlers)
                Set(go.AddComponent(handler), "_instructionName", name);
            return go;
        }

        [Fact] // J46
        public void AGrantedRewardUnlocksWhatRequiresItAndIsKeptInTheProfile()
        {
            DataFolder("rewards");
            var boot = Boot();
            var scene = Child(boot, "Scene");
            // The scene is kept inactive until the sequencer, the unlock handler and the door are
            // all attached.
            scene.SetActive(false);
            var machine = Sequencer(scene, "Block,Label,Instruction,Parameters\nOpenDoor,,AddFlags,doorOpened\n",
                (typeof(AddFlagsInstructionHandler), "AddFlags")).GetComponent<InstructionMachine>();
            Add<UnlockHandler>(scene);
            // The door requires reward Key and names block OpenDoor as its sequence, and that
            // block sets flag doorOpened.
            var door = Add<PlaySequenceUnlockable>(Child(scene, "Door"), "_id", "Door", "_rewardRequirement", "Key", "sequenceName", "OpenDoor");
            scene.SetActive(true);
            Frames(3);
            // Three frames pass without the flag, so the sequence does not play before the reward
            // is granted.
            Assert.False(machine.HasFlag("doorOpened"));

            rewards.Reward("Key");

            // Granting Key should lead the door to consume the reward within 60 frames and play
            // its block.
            Assert.True(UnityHost.RunUntil(() => rewards.HasRewardConsumed(door), 60));
            Assert.True(machine.HasFlag("doorOpened"));

            SaveAndRestart();
            // After the restart, the granted reward and the door's consumption of it both come
            // from the saved file, while a reward id that was never granted stays absent.
            Assert.True(rewards.HasReward("Key"));
            Assert.True(rewards.HasRewardConsumed(door));
            Assert.False(rewards.HasReward("Other"));
        }

        /// <summary>An inventory of coins: found coins add five, each purchase subtracts its price.</summary>
        static ItemConfiguration Coins(GameObject scene)
        {
            // Each modifier ties a reward id to a change in the coin amount. CoinsFound adds 5,
            // and buying the crown then leaves 5 - 3 = 2.
            var coin = Asset<ItemConfiguration>("_itemId", "Coin");
            var item = new Inventory.InventoryItem();
            Set(item, "_itemConfiguration", coin);
            Set(item, "_rewardConfigs", new List<Inventory.InventoryItemRewardAmountConfig>
            {
                Modifier("CoinsFound", 5), Modifier("BoughtCrown", -3), Modifier("BoughtCastle", -10),
            });
            Add<InventoryHandler>(scene);
            // The single coin entry is the only inventory item, which the wardrobe test relies on
            // when it reads the amount with Single.
            Add<Inventory>(scene, "inventoryItems", new DependencyCollection<Inventory.InventoryItem> { item });
            return coin;
        }

        static Inventory.InventoryItemRewardAmountConfig Modifier(string reward, int value)
        {
            var config = new Inventory.InventoryItemRewardAmountConfig();
            Set(config, "_rewardRequirement", reward);
            Set(config, "_modifyValue", value);
            return config;
        }

        [Fact] // J46, J47
        public void TheWardrobePreviewsEquipsAndSavesAndBuyingSpendsCoins()
        {
            DataFolder("wardrobe");
            var boot = Boot();
            var hat = Asset<MinifigureWardrobe_Drawer>("_drawerId", "Hat");
            var capConfig = Asset<MinifigureWardrobe_ItemConfiguration>("_drawer", hat, "_items", new List<MinifigureWardrobe_ItemConfiguration.MinifigureWardrobeItem_SlotConfig>(),
                "_occupationChecks", new List<MinifigureWardrobe_ItemConfiguration.MinifigureWardrobeItem_DrawerOverlapConfig>());
            var crownConfig = Asset<MinifigureWardrobe_ItemConfiguration>("_drawer", hat, "_items", new List<MinifigureWardrobe_ItemConfiguration.MinifigureWardrobeItem_SlotConfig>(),
                "_occupationChecks", new List<MinifigureWardrobe_ItemConfiguration.MinifigureWardrobeItem_DrawerOverlapConfig>());
            var cap = Asset<MinifigureWardrobe_Item_Equipable>("_id", "Cap", "_configuration", capConfig);
            // The equipable crown is locked behind BoughtCrown, the reward that buying
            // CrownForSale grants; CastleForSale grants BoughtCastle.
            var crown = Asset<MinifigureWardrobe_Item_Equipable>("_id", "Crown", "_configuration", crownConfig, "_unlockRewardRequirement", "BoughtCrown");
            var crownForSale = Asset<MinifigureWardrobe_Item_Buyable>("_id", "CrownForSale", "_configuration", crownConfig, "_boughtReward", "BoughtCrown");
            var castleForSale = Asset<MinifigureWardrobe_Item_Buyable>("_id", "CastleForSale", "_configuration", crownConfig, "_boughtReward", "BoughtCastle");
            // The cap is the drawer's fallback, which is why the drawer wears it at start and
            // again after an empty preset is selected.
            Set(hat, "fallbackWardrobeItem", cap);

            var scene = Child(boot, "Scene");
            scene.SetActive(false);
            Coins(scene);
            // The wardrobe and the preset button both read and write the selected slot through
            // this binding, found by the name WardrobeSlot.
            Add<IntRootBinding>(scene, "_injectName", "WardrobeSlot");
            var wardrobe = Add<MinifigureWardrobe>(scene, "_wardrobeDrawers", new List<MinifigureWardrobe_Drawer> { hat },
                "_wardrobeItems", new List<MinifigureWardrobe_Item> { cap, crown, crownForSale, castleForSale }, "selectedMinifigureSlotBindingName", "WardrobeSlot");
            var offer = Add<RootBinding<IBuyable>>(scene, "_injectName", "Offer");
            var equipped = Add<MinifigureWardrobe_Item_DefaultValueRootBinding>(scene, "_injectName", "Equipped");
            var buyGo = Child(scene, "Buy");
            var buy = buyGo.AddComponent<UnityEngine.UI.Button>();
            // The buy button reads what is offered from the Offer binding and writes the purchased
            // item to the Equipped binding.
            Add<WardrobeItemBuyButton>(buyGo, "buyableBindingName", "Offer", "equippedBindingName", "Equipped");
            var nextPreset = Child(scene, "NextPreset").AddComponent<UnityEngine.UI.Button>();
            Add<WardrobePresetButton>(nextPreset.gameObject, "SourceName", "WardrobeSlot");
            var selectedDrawer = Add<MinifigureWardrobe_Drawer_DefaultValueRootBinding>(scene, "_injectName", "SelectedDrawer");
            // This component listens to SelectedDrawer and drops the wardrobe's preview when that
            // binding changes.
            Add<MinifigureWardrobe_ResetPreviewOnDrawerBindingChanged>(scene, "sourceName", "SelectedDrawer");
            scene.SetActive(true);
            Frames(3);
            // With no saved wardrobe, the drawer shows its fallback cap.
            Assert.Same(cap, hat.CurrentMinifigureWardrobeItem);

            // Selecting a drawer drops the preview.
            wardrobe.PreviewItem(crown);
            selectedDrawer.SetImmediate(hat);
            Frames();
            Assert.Null(hat.CurrentMinifigureWardrobeItemPreview);

            // Preview and apply: the drawer wears the previewed item, and the profile is saved.
            wardrobe.PreviewItem(crown);
            Assert.Same(crown, hat.CurrentMinifigureWardrobeItemPreview);
            Assert.True(wardrobe.HasModifications);
            wardrobe.ApplyModifications();
            Assert.Same(crown, hat.CurrentMinifigureWardrobeItem);
            // Once applied, nothing is left to apply.
            Assert.False(wardrobe.HasModifications);

            // Buying: five coins buy the crown for three; the castle for ten is refused.
            rewards.Reward("CoinsFound");
            offer.SetImmediate(crownForSale);
            buy.onClick.Invoke();
            Assert.True(rewards.HasReward("BoughtCrown"));
            Assert.Same(crown, equipped.Data);
            // Five coins from CoinsFound minus three for the crown leave an amount of 2.
            Assert.Equal(2, Object.FindObjectOfType<Inventory>().Data.Single().Amount);
            offer.SetImmediate(castleForSale);
            buy.onClick.Invoke();
            Assert.False(rewards.HasReward("BoughtCastle"));
            // With 2 coins left against the castle's cost of 10, the reward is neither granted nor
            // unlockable.
            Assert.False(InventoryHandler.CanUnlock("BoughtCastle"));

            // The next preset is an empty slot: the drawer falls back to the cap, and the slot is kept.
            nextPreset.onClick.Invoke();
            Frames();
            Assert.Same(cap, hat.CurrentMinifigureWardrobeItem);
            // The preset button moved the selection from slot 0 to slot 1, and this choice is
            // stored in the profile.
            Assert.Equal(1, minifigureProfile.SerializedMinifigure.selectedWardrobeSlotId);

            SaveAndRestart();
            // Slot 0 is the slot the crown was applied to, so its saved Hat drawer still names
            // Crown even though slot 1 is selected.
            minifigureProfile.GetMinifigureWardrobe(0, out var saved);
            Assert.True(minifigureProfile.GetMinifigureWardrobeDrawer(saved, "Hat", out var drawer));
            Assert.Equal("Crown", drawer.wardrobeItemId);
            Assert.True(rewards.HasReward("BoughtCrown"));
        }

        [Fact] // J48
        public void ASkillIsSelectedChargedAndCastAndALockedOneIsRefused()
        {
            DataFolder("skills");
            var boot = Boot();
            object castSettings = new SkillConfig.SkillCastSettings();
            Set(castSettings, "_timelineName", "HoverCast");
            // Hover has 3 ticks of one unit each and is cast through the HoverCast timeline, which
            // the director registered below provides.
            var hover = Asset<SkillConfig>("_id", "Hover", "_rewardRequirement", "HoverUnlocked", "_ticks", 3, "_unitsPerTick", 1f, "_castSettings", castSettings);
            // Crush needs CrushUnlocked, which this test never grants.
            var crush = Asset<SkillConfig>("_id", "Crush", "_rewardRequirement", "CrushUnlocked", "_ticks", 2, "_unitsPerTick", 1f);
            // Glide shares Hover's reward and timeline but has -1 ticks, which marks it as
            // endless.
            var glide = Asset<SkillConfig>("_id", "Glide", "_rewardRequirement", "HoverUnlocked", "_ticks", -1, "_unitsPerTick", 1f, "_castSettings", castSettings);
            var scene = Child(boot, "Scene");
            scene.SetActive(false);
            Add<ZALVETIA.Essentials.States.StateManager>(scene, "layerDefinitions", SceneData.LayerDefinitions("SkillActive:0"));
            Add<SkillConfigDefaultValueRootBinding>(scene, "_injectName", "CurrentSkill");
            Add<FloatRootBinding>(scene, "_injectName", "SkillCharge");
            Add<BoolRootBinding>(scene, "_injectName", "SkillError");
            var input = Add<BoolRootBinding>(scene, "_injectName", "SkillInput");
            Add<BoolRootBinding>(scene, "_injectName", "SequencePlaying");
            var selected = Add<SelectedMinifigureBinding>(scene);
            Add<WorldDefaultValueRootBinding>(scene, "_injectName", "CurrentWorld");
            Add<WorldDefaultValueRootBinding>(scene, "_injectName", "SelectedWorld");
            Add<StringRootBinding>(scene, "_injectName", "CurrentScene");
            // An empty Loading scene is registered so that the loading scene reference of the
            // scene handler can be loaded.
            UnityHost.RegisterScene("Loading", loading => { });
            Add<SingleSceneHandler>(scene, "currentWorldBindingName", "CurrentWorld", "selectedWorldBindingName", "SelectedWorld", "currentWorldSceneNameBindingName", "CurrentScene",
                "gameStartupScene", Scene("Assets/Scenes/Startup.unity"), "loadingScene", Scene("Assets/Scenes/Loading.unity"));
            var handler = Add<SkillHandler>(scene, "allSkills", new List<SkillConfig> { hover, crush, glide }, "skillWheelLockedScenes", new List<SceneReference>(),
                "currentSkillRootBindingName", "CurrentSkill", "currentSkillChargeRootBindingName", "SkillCharge", "skillCastPredicateErrorBindingName", "SkillError");
            var caster = Add<SkillCastHandler>(scene, "skillInputBindingName", "SkillInput", "sequenceDuringSkillUseBindingName", "SequencePlaying", "stateCondition", "");
            var timeline = Child(scene, "HoverCast");
            timeline.AddComponent<UnityEngine.Playables.PlayableDirector>();
            timeline.AddComponent<PlayableDirectorRegistrar>();
            var figure = Child(scene, "Minifigure");
            figure.AddComponent<FrictionCharacterController_Update>();
            var minifigure = Add<MinifigureAnimatorUpdater>(figure, "animator", figure.AddComponent<Animator>(), "currentSkillConfigBindingName", "CurrentSkill");
            scene.SetActive(true);
            Frames(3);
            selected.SetImmediate(minifigure);

            handler.SetCurrentSkill(crush);
            // Crush's reward is missing, so selecting it leaves no current skill.
            Assert.Null(handler.CurrentSkill);

            rewards.Reward("HoverUnlocked");
            handler.SetCurrentSkill(hover);
            Assert.Same(hover, handler.CurrentSkill);
            // The charge starts at the tick count, 3 ticks times 1 unit.
            Assert.Equal(3f, handler.SkillCharge);

            // A cast spends one tick; holding the button casts once, a new press casts again.
            Frames();
            input.SetImmediate(true);
            Frames(3);
            // Holding the button for three frames spends one tick, so the charge goes from 3 to 2.
            Assert.Equal(2f, handler.SkillCharge);
            input.SetImmediate(false);
            Frames();
            input.SetImmediate(true);
            Frames(3);
            // The release and the new press spend a second tick, so the charge goes from 2 to 1.
            Assert.Equal(1f, handler.SkillCharge);
            // The cast has already ended, so the handler reports no active skill.
            Assert.False(caster.CurrentSkillActive);

            // An endless skill (-1 ticks) is cast without being used up.
            handler.SetCurrentSkill(glide);
            // The button is released first, so that the press on the next frame counts as new.
            input.SetImmediate(false);
            Frames();
            input.SetImmediate(true);
            Frames(3);
            // The charge is still -1 after a full press: an endless skill spends nothing.
            Assert.Equal(-1f, handler.SkillCharge);
        }

        static SceneReference Scene(string path)
        {
            var scene = new SceneReference();
            Set(scene, "scenePath", path);
            return scene;
        }

        [Fact] // J49
        public void AMinigamesStateIsSavedAndRestored()
        {
            DataFolder("minigames");
            var boot = Boot();
            // The same scene is built before and after the restart, so the second build can show
            // only the block position that the profile kept.
            GameObject Scene(out InstructionMachine machine, out PointOfInterestRootBinding selected)
            {
                var scene = Child(boot, "Scene");
                scene.SetActive(false);
                Add<MinigamesHandler>(scene);
                // Block SlideRight sets flag Move_Right and then runs MoveBlock on the selected
                // point of interest. The move reports its outcome as a Move_Success or Move_Fail
                // flag.
                machine = Sequencer(scene, "Block,Label,Instruction,Parameters\nSlideRight,,AddFlags,Move_Right\n,,MoveBlock,\n",
                    (typeof(AddFlagsInstructionHandler), "AddFlags"), (typeof(Minigame_MoveBlock_InstructionHandler), "MoveBlock")).GetComponent<InstructionMachine>();
                Set(machine.GetComponent<Minigame_MoveBlock_InstructionHandler>(), "selectedPointOfInterestName", "SelectedPointOfInterest");
                selected = Add<PointOfInterestRootBinding>(scene, "_injectName", "SelectedPointOfInterest", "resetOnLayerStateTransition", new ZALVETIA.Essentials.States.LayerStateTransition("", "", ""));
                var game = Child(scene, "SlidingBlocks");
                var blocks = Child(game, "Blocks");
                Child(blocks, "Block").AddComponent<PointOfInterest>();
                // A second block two tiles (of 40 units) to the right.
                Child(blocks, "Other").AddComponent<PointOfInterest>().transform.localPosition = new Vector3(80, 0, 0);
                Add<Minigame_MoveBlock>(game, "persistentDataId", "SlidingBlocks", "moveableBlocksContainer", blocks.transform,
                    "moveAreaBlockedState", Grid(3, 1));
                scene.SetActive(true);
                Frames(3);
                return scene;
            }

            var first = Scene(out var sequencer, out var selection);
            var block = first.GetComponentInChildren<PointOfInterest>();
            selection.SetImmediate(block);
            sequencer.ExecuteInstructionBlock("SlideRight");
            Assert.True(UnityHost.RunUntil(() => sequencer.Idle, 20));
            Assert.True(sequencer.HasFlag("Move_Success"));
            Vector3 position = block.transform.localPosition;
            Assert.NotEqual(Vector3.zero, position);
            // The other block holds the next tile, from the start on.
            sequencer.ExecuteInstructionBlock("SlideRight");
            Assert.True(UnityHost.RunUntil(() => sequencer.Idle, 20));
            Assert.True(sequencer.HasFlag("Move_Fail"));
            Assert.Equal(position, block.transform.localPosition);
            // After a reset the block slides right again: the tile it had left is free.
            first.GetComponentInChildren<Minigame_MoveBlock>().ResetMinigame();
            // The reset puts the block back at its start position, which is zero.
            Assert.Equal(Vector3.zero, block.transform.localPosition);
            sequencer.ExecuteInstructionBlock("SlideRight");
            Assert.True(UnityHost.RunUntil(() => sequencer.Idle, 20));
            Assert.Equal(position, block.transform.localPosition);

            SaveAndRestart();
            var second = Scene(out _, out _);
            // The rebuilt scene places the block where the last slide left it, restored under the
            // persistent id SlidingBlocks.
            Assert.Equal(position, second.GetComponentInChildren<PointOfInterest>().transform.localPosition);
        }

        /// <summary>A free row of tiles (1 = free) for the sliding-block minigame.</summary>
        static object Grid(int columns, int rows)
        {
            // GridAreaStates keeps its rows as an array of a non-public nested type Cols, so they
            // are built through reflection. For example, Grid(3, 1) gives one Cols whose cols are
            // {1, 1, 1}.
            object grid = new GridAreaStates { dimensions = new Vector2Int(columns, rows) };
            var colsType = typeof(GridAreaStates).GetNestedType("Cols", System.Reflection.BindingFlags.NonPublic);
            var rowArray = System.Array.CreateInstance(colsType, rows);
            for (int r = 0; r < rows; r++)
            {
                object cols = System.Activator.CreateInstance(colsType);
                Set(cols, "cols", Enumerable.Repeat(1, columns).ToArray());
                rowArray.SetValue(cols, r);
            }
            Set(grid, "rows", rowArray);
            return grid;
        }

        [Fact] // J50
        public void APointOfInterestTakesTheStateItsRewardsSelectAndPlaysItsSequence()
        {
            DataFolder("poi");
            var boot = Boot();
            var scene = Child(boot, "Scene");
            scene.SetActive(false);
            var machine = Sequencer(scene, "Block,Label,Instruction,Parameters\nOpenGate,,AddFlags,gateOpened\n,,Reward,\n",
                (typeof(AddFlagsInstructionHandler), "AddFlags"), (typeof(RewardInstructionHandler), "Reward")).GetComponent<InstructionMachine>();
            var selected = Add<PointOfInterestRootBinding>(scene, "_injectName", "SelectedPointOfInterest", "resetOnLayerStateTransition", new ZALVETIA.Essentials.States.LayerStateTransition("", "", ""));
            // The selected point's quest text, typed in by its tracker, and the gate's interaction text from its state.
            Add<ConfigurableLocalizer>(scene, "localisations", new[] { Framework2Tests.Language(Localizer.LanguageId.English, "en", "LC_Closed\tFind the key\r\nLC_Unlocked\tOpen the gate") });
            Add<PointOfInterestToCurrentPOIStateBinding>(scene, "_injectName", "SelectedState", "SourceName", "SelectedPointOfInterest");
            var quest = Child(scene, "Quest").AddComponent<TMPro.TextMeshProUGUI>();
            var tracker = Add<QuestTrackerTextUpdater>(quest.gameObject, "animator", quest.gameObject.AddComponent<Animator>(), "aniVisibilityParameter", "Visible",
                "textWriteTime", 0.1f, "newTextShowTime", 0.05f);
            Add<QuestText>(quest.gameObject, "SourceName", "SelectedState", "textUpdater", tracker);
            var interaction = Add<StringRootBinding>(scene, "_injectName", "Interaction");
            var gate = Child(scene, "Gate");
            Add<PointOfInterestStateInteractionTextBinder>(gate, "targetBindingName", "Interaction");
            gate.AddComponent<PointOfInterest>();
            // The [POI] prefix stands for the point's object name: granting GateKey reaches
            // threshold [POI]Key on Gate, and the sequence reward [POI]Opened shows up as
            // GateOpened.
            var state = Add<PointOfInterestState>(gate, "rewardStateMapping", new List<PointOfInterestState.POIRewardStateMapping>
            {
                StateMapping("", "Closed"), StateMapping("[POI]Key", "Unlocked"), StateMapping("[POI]Opened", "Open"),
            });
            var sequenceMapping = new PointOfInterestStateSequencePlayer.PoiStateSequenceMapping();
            Set(sequenceMapping, "_state", "Unlocked");
            Set(sequenceMapping, "_sequenceName", "OpenGate");
            Set(sequenceMapping, "_sequenceReward", "[POI]Opened");
            var player = Add<PointOfInterestStateSequencePlayer>(gate, "mapping", new List<PointOfInterestStateSequencePlayer.PoiStateSequenceMapping> { sequenceMapping });
            scene.SetActive(true);
            Frames(3);
            // No reward is granted yet, so only the empty threshold matches and the state is
            // Closed.
            Assert.Equal("Closed", state.Data);
            // The quest text comes while the empty one is shown and is typed in; the next state's text comes while
            // it is being typed: the first call stops, and the new text is typed, shown, then hidden.
            selected.SetImmediate(gate.GetComponent<PointOfInterest>());
            // The tracker types the text in, so the first word of "Find the key" appears before
            // the rest.
            Assert.True(UnityHost.RunUntil(() => quest.text == "Find", 100));
            rewards.Reward("GateKey");
            Frames();
            Assert.Equal("Unlocked", state.Data);
            // The interaction key is LC_Use followed by the state, here LC_UseUnlocked.
            Assert.Equal("LC_UseUnlocked", interaction.Data);
            var shown = new List<string>();
            // Each poll sleeps 5 ms and records the text, so partial texts such as "Open" are
            // caught before the animator's Visible parameter turns false.
            Assert.True(UnityHost.RunUntil(() => { System.Threading.Thread.Sleep(5); shown.Add(quest.text); return !quest.GetComponent<Animator>().GetBool("Visible"); }, 200));
            Assert.Equal("Open the gate", quest.text);
            Assert.Contains("Open", shown);

            player.PlaySequence();
            // Once the block has run, its reward moves the gate to the Open state.
            Assert.True(UnityHost.RunUntil(() => machine.Idle && state.Data == "Open", 30));
            Assert.True(machine.HasFlag("gateOpened"));
            Assert.True(rewards.HasReward("GateOpened"));
        }

        static PointOfInterestState.POIRewardStateMapping StateMapping(string threshold, string state)
        {
            var mapping = new PointOfInterestState.POIRewardStateMapping();
            Set(mapping, "_rewardThreshold", threshold);
            Set(mapping, "_state", state);
            // The interaction key is derived from the state name, for example LC_UseClosed for
            // Closed.
            Set(mapping, "_interactionLokaKey", "LC_Use" + state);
            return mapping;
        }

        [Fact] // J50
        public void AnInstructionPlacesThePlayerAtAPointOfInterest()
        {
            var scene = Root("Scene");
            // BeamUp teleports to child Top of point Tower. FaceDoor turns toward child Door of
            // Tower and then sets flag facedDoor.
            var machine = Sequencer(scene, "Block,Label,Instruction,Parameters\nBeamUp,,TeleportPlayer,Tower | Top\nFaceDoor,,TurnPlayer,Tower | Door | 0\n,,AddFlags,facedDoor\n",
                (typeof(TeleportPlayerToPointOfInterestInstructionHandler), "TeleportPlayer"), (typeof(LerpPlayerRotationToPointOfInterestInstructionHandler), "TurnPlayer"),
                (typeof(AddFlagsInstructionHandler), "AddFlags")).GetComponent<InstructionMachine>();
            Set(machine.GetComponent<TeleportPlayerToPointOfInterestInstructionHandler>(), "selectedMinifigureBindingName", "Player");
            Set(machine.GetComponent<LerpPlayerRotationToPointOfInterestInstructionHandler>(), "selectedMinifigureBindingName", "Player");
            var selected = Add<SelectedMinifigureBinding>(scene, "_injectName", "Player");
            var tower = Child(scene, "Tower");
            tower.transform.position = new Vector3(10f, 0f, 5f);
            tower.AddComponent<PointOfInterest>();
            var top = Child(tower, "Top");
            top.transform.localPosition = new Vector3(0f, 8f, 0f);
            top.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Child(tower, "Door").transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            var figure = Child(scene, "Minifigure");
            figure.AddComponent<UnityEngine.AI.NavMeshAgent>();
            figure.AddComponent<FrictionCharacterController_Update>();
            Add<ZALVETIA.Essentials.States.StateManager>(scene, "layerDefinitions", SceneData.LayerDefinitions());
            Add<SkillConfigDefaultValueRootBinding>(scene, "_injectName", "CurrentSkill");
            var minifigure = Add<MinifigureAnimatorUpdater>(figure, "animator", figure.AddComponent<Animator>(), "currentSkillConfigBindingName", "CurrentSkill");
            scene.SetActive(true);
            Frames(3);
            selected.SetImmediate(minifigure);

            machine.ExecuteInstructionBlock("BeamUp");

            Assert.True(UnityHost.RunUntil(() => machine.Idle, 10));
            // The tower at (10, 0, 5) plus Top's local offset of (0, 8, 0) gives (10, 8, 5), and
            // the yaw of 90 comes from Top's rotation.
            Assert.Equal(new Vector3(10f, 8f, 5f), figure.transform.position);
            Assert.Equal(90f, figure.transform.eulerAngles.y, 3);
            // The character controller is still enabled after the teleport.
            Assert.True(figure.GetComponent<FrictionCharacterController_Update>().enabled);

            // Turned at once (speed 0) to face the door, the player goes on with the block's next line.
            machine.ExecuteInstructionBlock("FaceDoor");
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 10));
            // A speed of 0 gives Door's yaw of 180 as soon as the block finishes.
            Assert.Equal(180f, figure.transform.eulerAngles.y, 3);
            Assert.True(machine.HasFlag("facedDoor"));
        }

        [Fact]
        public void APointOfInterestPausesItsTimelineAgainAfterItsStateDroppedTheTimelineMidFade()
        {
            var scene = Root("Poi");
            var state = Add<StringRootBinding>(scene, "_injectName", "PoiState");
            var pause = Add<BoolRootBinding>(scene, "_injectName", "PauseTimeline");
            var fade = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            // Both fade directors play the same timeline, which has a single signal marker at 0.5.
            fade.CreateTrack<UnityEngine.Timeline.MarkerTrack>("Fade").CreateMarker<UnityEngine.Timeline.SignalEmitter>(0.5);
            var fadeTo = Add<UnityEngine.Playables.PlayableDirector>(Child(scene, "FadeToIdle"), "m_PlayableAsset", fade);
            var fadeFrom = Add<UnityEngine.Playables.PlayableDirector>(Child(scene, "FadeFromIdle"), "m_PlayableAsset", fade);
            foreach (var director in new[] { fadeTo, fadeFrom })
            {
                director.playOnAwake = false;
                // With wrap mode None the director stops at its end instead of looping, so the end
                // of the fade shows as a state other than Playing.
                director.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.None;
            }
            var player = Child(scene, "Player");
            Add<UnityEngine.Playables.PlayableDirector>(Child(player, "TalkLoop")).playOnAwake = false;
            var talk = new PointOfInterestStateTimelinePlayer.PoiStateTimelineMapping();
            Set(talk, "_state", "Talk");
            Set(talk, "_timelineName", "TalkLoop");
            Add<PointOfInterestStateTimelinePlayer>(player, "mapping", new List<PointOfInterestStateTimelinePlayer.PoiStateTimelineMapping> { talk }, "poiStateBindingName", "PoiState",
                "pauseTimelineBindingName", "PauseTimeline", "fadeToIdlePlayableDirector", fadeTo, "fadeFromIdlePlayableDirector", fadeFrom);
            scene.SetActive(true);
            // Talk is mapped to the TalkLoop director under Player.
            state.SetImmediate("Talk");
            Frames(2);

            // The state leaves its timeline while the fade to idle plays; the fade then ends.
            pause.SetImmediate(true);
            Frames();
            // Pausing during Talk starts the fade to idle.
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, fadeTo.state);
            state.SetImmediate("Idle");
            Assert.True(UnityHost.RunUntil(() => fadeTo.state != UnityEngine.Playables.PlayState.Playing, 60));

            state.SetImmediate("Talk");
            pause.SetImmediate(false);
            Frames(2);
            pause.SetImmediate(true);
            Frames();
            // Returning to Talk and pausing again must start the fade to idle a second time, even
            // though the state left Talk while the earlier fade was still playing.
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, fadeTo.state);
        }

        [Fact]
        public void AWorldTextBoxOfAPointOfInterestFacingTheCameraTakesTheIntoCameraRotation()
        {
            var root = Root("Poi");
            var cameraObject = Child(root, "Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.transform.rotation = Quaternion.Euler(20, 30, 0);
            var poi = Child(root, "Guide");
            poi.AddComponent<PointOfInterest>();
            // The camera's yaw is 30 and the point's yaw is 210, 180 apart, so the point faces the
            // camera and the into-camera rotation of zero applies.
            poi.transform.rotation = Quaternion.Euler(0, 210, 0);
            var box = Child(poi, "TextBox");
            Add<WorldTextBoxRotation>(box, "rotationWhenLookingIntoCam", new Vector3(0, 0, 0), "rotationWhenLookingLeft", new Vector3(0, -90, 0), "rotationWhenLookingRight", new Vector3(0, 90, 0));
            root.SetActive(true);
            Frames();

            Assert.Equal(Vector3.zero, box.transform.localEulerAngles);
        }

        [Fact] // J51
        public void MarchingCubeTileIdsAreMatchedWithTheirVariants()
        {
            var container = ScriptableObject.CreateInstance<MarchingCubeVertexConfigurationContainer>();
            container.vertexConfigurations = new List<MarchingCubeVertexConfiguration>
            {
                new MarchingCubeVertexConfiguration { parseName = "A", type = "0" },
                new MarchingCubeVertexConfiguration { parseName = "G", type = "1" },
            };

            // The container maps parse name A to type 0 and G to type 1, so the bottom A_G_A_G
            // reads 0101. The top gives two variants, 0010 and 0000.
            var ids = MarchingCubeTileIdVariantCreator.CreateIdVariants("A_G_A_G-A_A_G,A_A", container);

            Assert.Equal(new[] { "0101,0010", "0101,0000" }.OrderBy(x => x), ids.Select(x => x.bottom + "," + x.top).OrderBy(x => x));
            var flat = ids.Single(x => x.top == "0000");
            // 1010 is 0101 shifted by one position, so it matches with rotation 1 and no
            // mirroring.
            Assert.True(flat.GetMatch("1010,0000", out int rotation, out bool mirrored));
            Assert.Equal(1, rotation);
            Assert.False(mirrored);
            // 1110 has three ones against the bottom's two, so no rotation or mirror matches.
            Assert.False(flat.GetMatch("1110,0000", out _, out _));
            // X is not a parse name in the container, so creating the variants throws.
            Assert.Throws<System.Exception>(() => MarchingCubeTileIdVariantCreator.CreateIdVariants("A_X_A_A-A_A_A_A", container));
        }

        /// <summary>
        /// The Castle world with the scene handler next to the boot services, and the Castle scene, loaded as the
        /// handler loads a world's scene, with its minifigure on the nav mesh. Returns the minifigure.
        /// </summary>
        Transform Castle()
        {
            var castle = Asset<World>("_worldName", "Castle", "_scenes", new List<SceneReference> { Scene("Assets/Scenes/Castle.unity") });
            // The world list of the boot's WorldProfile is replaced with the single Castle world,
            // so its saved data is stored under that world.
            Set(Object.FindObjectOfType<WorldProfile>(), "worlds", new List<World> { castle });
            var worlds = Root("Worlds");
            Add<WorldDefaultValueRootBinding>(worlds, "_injectName", "CurrentWorld");
            Add<WorldDefaultValueRootBinding>(worlds, "_injectName", "SelectedWorld");
            Add<StringRootBinding>(worlds, "_injectName", "CurrentScene");
            Add<SingleSceneHandler>(worlds, "currentWorldBindingName", "CurrentWorld", "selectedWorldBindingName", "SelectedWorld", "currentWorldSceneNameBindingName", "CurrentScene",
                "gameStartupScene", Scene("Assets/Scenes/Startup.unity"), "loadingScene", Scene("Assets/Scenes/Loading.unity"));
            // The scene handler's root is placed next to the boot services, under the same parent.
            worlds.transform.SetParent(profiles.transform.parent, false);
            UnityHost.RegisterScene("Loading", loading => { });
            worlds.SetActive(true);
            // This callback builds the Castle scene's content whenever the host loads the scene.
            UnityHost.RegisterScene("Castle", scene =>
            {
                var level = new GameObject("Level");
                Add<ZALVETIA.Essentials.States.StateManager>(level, "layerDefinitions", SceneData.LayerDefinitions("Minifigure:Walk"));
                Add<SelectedMinifigureBinding>(level, "_injectName", "SelectedMinifigure");
                Add<TelroDex.NavMeshBuilder>(level, "navMeshSurface", level.AddComponent<UnityEngine.AI.NavMeshSurface>(),
                    "visibilityCondition", "Minifigure:Walk", "selectedMinifigureBindingName", "SelectedMinifigure");
                var figure = Child(level, "Minifigure");
                Add<SerializedMinifigureHandler>(figure, "minifigureAgent", figure.AddComponent<UnityEngine.AI.NavMeshAgent>(),
                    "activeState", new ZALVETIA.Essentials.States.LayerState("Minifigure", "Walk"));
            });
            UnityHost.LoadSceneNow("Castle", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            // The minifigure is found by its path under Level in the loaded scene.
            return GameObject.Find("Level/Minifigure").transform;
        }

        [Fact] // J52
        public void TheMinifigureStandsWhereItWasLeftWhenItsSceneIsEnteredAgain()
        {
            DataFolder("minifigure");
            Boot();
            var figure = Castle();
            Frames(3);
            // A pose is set, and a frame passes before saving.
            figure.SetPositionAndRotation(new Vector3(3f, 0f, 7f), Quaternion.Euler(0f, 90f, 0f));
            Frames();

            SaveAndRestart();
            figure = Castle();
            Frames();

            Assert.Equal(new Vector3(3f, 0f, 7f), figure.position);
            Assert.Equal(90f, figure.eulerAngles.y, 3);
            // Exactly one world entry is saved, and it names the Castle scene.
            Assert.Equal("Castle", Object.FindObjectOfType<WorldProfile>().SerializedWorlds.serializedWorlds.Single().sceneName);
        }

        [Fact] // J53
        public void TheLocalizationTestToolBrowsesCsvLanguageFilesInItsDialogBox()
        {
            ConfigurableLocalizer.LocalizerTextAsset File(string name, string csv)
            {
                var file = new ConfigurableLocalizer.LocalizerTextAsset();
                Set(file, "_textFile", new TextAsset(csv) { name = name });
                return file;
            }
            // Menu has only English, while Dialogue has English and German, so stepping languages
            // behaves differently in each file.
            var files = new List<ConfigurableLocalizer.LocalizerTextAsset> { File("Menu", "Key,English\nStart,Start game\n"), File("Dialogue", "Key,English,German\nHello,Hello,Hallo\n") };
            // The dialog box prefab: its bindings and the text box that the tool looks up by path.
            var prefab = UnityHost.CreatePrefab("DialogBox");
            prefab.AddComponent<HierarchyServicesProvider>();
            Add<BoolRootBinding>(prefab, "_injectName", "SpeakingBinding");
            Add<StringRootBinding>(prefab, "_injectName", "TextBinding");
            // The text box sits at Canvas/MaxBounds/MaxSize/TextBox/Text, the path at which the
            // tool looks it up.
            var text = Child(Child(Child(Child(Child(prefab, "Canvas"), "MaxBounds"), "MaxSize"), "TextBox"), "Text");
            text.AddComponent<TMPro.TextMeshProUGUI>();
            text.AddComponent<Febucci.UI.TextAnimator>();
            text.AddComponent<Febucci.UI.TextAnimatorPlayer>();
            var go = Root("Localization");
            Add<ConfigurableLocalizer>(go, "localisations", new[] { Framework2Tests.Language(Localizer.LanguageId.English, "en", "LC_HI\tHello") }, "additionalLocalizerTextFiles", files);
            Add<LocalizationTestTool>(go, "prefab", prefab);
            go.SetActive(true);
            string Shown() => Object.FindObjectsOfType<StringRootBinding>().Single(x => x.InjectName == "TextBinding").Data;

            // The cheat GUI is used with a debug build and OnGUI calls. Both settings are restored
            // in finally, so a failing assertion does not leave them on for other tests.
            Config_Essentials.DebugBuild = true;
            UnityHost.CallOnGUI = true;
            try
            {
                var cheatGui = new GameObject("CheatGui").AddComponent<ZALVETIA.Essentials.CheatGui.CheatGui>();
                Frames();
                cheatGui.enabled = true;
                Frames();
                GUIStandIn.Type("", nameof(LocalizationTestTool));
                // The foldout label is the prefix, a tab and the tool's type name; clicking it
                // opens the tool's section.
                GUIStandIn.Click(ZALVETIA.Essentials.CheatGui.CheatGui.GetFoldoutPrefix(false) + "\t" + typeof(LocalizationTestTool));
                Frames();
                GUIStandIn.Click("Show");
                Frames();
                // Show starts with the first file's first language, Menu in English.
                Assert.Equal("Start game", Shown());

                // The first arrow steps the file, the second the language: the dialogue in German.
                GUIStandIn.Click("→");
                GUIStandIn.Click("→");
                Frames();
                Assert.Equal("Hallo", Shown());

                // Back to the menu, which has no German: its one language is shown.
                GUIStandIn.Click("→");
                Frames();
                Assert.Equal("Start game", Shown());
            }
            finally
            {
                Config_Essentials.DebugBuild = false;
                UnityHost.CallOnGUI = false;
                GUIStandIn.Clear();
            }
        }
    }
}
