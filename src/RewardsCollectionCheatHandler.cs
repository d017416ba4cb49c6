/*
 * Cheat GUI panel for reward-granting game collections. OnServiceChanged collects every
 * GameCollectionHandler_Rewards in the scene, inactive ones included, with fresh per-entry UI
 * state. DrawGUI lists those whose collection id contains the filter text. Each expanded entry
 * shows progress and reward buttons, and it can grant the next missing rewards or remove all of
 * them in the injected RewardProfile. A handler's reward list is read from its private "rewards"
 * field through reflection.
 */
using TelroDex.Unlockables;
using TelroDex.UnlockableContent.Rewards;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameCollections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

public class RewardsCollectionCheatHandler : InitializationBehaviour
{
    /// <summary>
    /// Per-collection UI state kept between GUI calls: fold state, the amount typed in and whether
    /// the reward list is expanded.
    /// </summary>
    private class GameCollectionHandler_Rewards_EntryInfo
    {
        public bool isFoldout;
        public int amountToAdd;
        public bool showRewards; 
    }

    [Injected]
    private RewardProfile rewardProfile;

    [SerializeField]
    private string rewardProfileName;

    [Injected]
    private IBinding<World> currentWorldBinding;

    [SerializeField]
    private string currentWorldBindingName;

    private string collectionHandlerFilter = "";

    /// <summary>
    /// Stays null until OnServiceChanged runs. Until then DrawGUI draws nothing.
    /// </summary>
    private Dictionary<GameCollectionHandler_Rewards, GameCollectionHandler_Rewards_EntryInfo> collectionHandlersLookup;

    /// <summary>
    /// Resolved once for the type and reused for every handler instance.
    /// </summary>
    private static FieldInfo collectionHandlerRewardsField = ReflectionExtensions.GetField(typeof(GameCollectionHandler_Rewards), "rewards", false).field;
    /// <summary>
    /// Background tint for rewards the profile already has.
    /// </summary>
    private static Color unlockedColor = new Color(0.3f, 0.77f, 0.42f, 0.8f);

    const float space = 10f;

    protected override IEnumerable AwakeEx()
    {
        return WaitAll(
            base.AwakeEx(),
            GetService(out rewardProfile, rewardProfileName),
            GetService(out currentWorldBinding, currentWorldBindingName, false, true, true));
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // Each rebuild discards earlier fold and amount state.
        var collectionHandlers = GameObject.FindObjectsOfType<GameCollectionHandler_Rewards>(true);
        collectionHandlersLookup = collectionHandlers.ToDictionary(x => x, _ => new GameCollectionHandler_Rewards_EntryInfo());
    }

    [CheatGuiCustomContent]
    private Cursor DrawGUI(Cursor cursor, bool isRenderPass)
    {
        if (collectionHandlersLookup == null)
        {
            return cursor;
        }

        // Lowercased here and matched against lowercased ids, so filtering ignores case. An empty
        // filter matches every entry.
        collectionHandlerFilter = CheatGui.InputField(ref cursor, isRenderPass, collectionHandlerFilter, "Filter")?.ToLowerInvariant();
        foreach (var entry in collectionHandlersLookup)
        {
            GameCollectionHandler_Rewards gameCollectionHandler_Rewards = entry.Key;

            if (ShouldDrawCollectionEntry(gameCollectionHandler_Rewards))
            {
                DrawCollectionHandlerEntry(ref cursor, isRenderPass, gameCollectionHandler_Rewards);
            }
        }

        return cursor;
    }

    private bool ShouldDrawCollectionEntry(GameCollectionHandler_Rewards gameCollectionHandler_Rewards)
    {
        return GetCollectionEntryName(gameCollectionHandler_Rewards).ToLowerInvariant().Contains(collectionHandlerFilter);
    }

    private void DrawCollectionHandlerEntry(ref Cursor cursor, bool isRenderPass, GameCollectionHandler_Rewards gameCollectionHandler_Rewards)
    {
        string name = GetCollectionEntryName(gameCollectionHandler_Rewards);
        // The fold state is read from and written back to the lookup, because the GUI call returns
        // the new state each pass.
        collectionHandlersLookup[gameCollectionHandler_Rewards].isFoldout = CheatGui.Foldout(ref cursor, isRenderPass, collectionHandlersLookup[gameCollectionHandler_Rewards].isFoldout, name);
        if (collectionHandlersLookup[gameCollectionHandler_Rewards].isFoldout)
        {
            // Indents the expanded content by 20, and the finally block removes it again.
            cursor.Indent(20);
            try
            {
                GameCollection gameCollection = gameCollectionHandler_Rewards.Collection;
                // Progress is Completion times Border rounded, so a Completion of 0.5 with a
                // Border of 8 shows "4/8".
                int amount = Mathf.RoundToInt(gameCollection.Completion * gameCollection.Border);
                CheatGui.Label(ref cursor, isRenderPass, $"Current Progress: {amount}/{gameCollection.Border}", labelStyle: CheatGui.CheatGUILabelStyle.MiniLabel);

                List<string> rewards = (List<string>)collectionHandlerRewardsField.GetValue(gameCollectionHandler_Rewards);

                bool showRewards = CheatGui.Foldout(ref cursor, isRenderPass, collectionHandlersLookup[gameCollectionHandler_Rewards].showRewards, "Rewards");
                collectionHandlersLookup[gameCollectionHandler_Rewards].showRewards = showRewards;

                if (showRewards)
                {
                    foreach (var reward in rewards)
                    {
                        // Allocates the line first so the button can be drawn in this rect.
                        Rect controlsPosition = cursor.Allocate(CheatGui.lineHeight);
                        // Saves the tint so only owned rewards are drawn green.
                        Color prevColor = GUI.backgroundColor;

                        if (rewardProfile.HasReward(reward))
                        {
                            GUI.backgroundColor = unlockedColor;
                            if (CheatGui.Button(ref controlsPosition, ref cursor, isRenderPass, reward))
                            {
                                // Clicking an owned reward deletes it, and the break stops drawing
                                // the rest of the list for this pass.
                                rewardProfile.DEBUGONLY_DeleteRewared(reward, true);
                                break;
                            }
                        }
                        else
                        {
                            if (CheatGui.Button(ref controlsPosition, ref cursor, isRenderPass, reward))
                            {
                                // Clicking a missing reward grants it, and the break likewise ends
                                // the list for this pass.
                                rewardProfile.Reward(reward);
                                break;
                            }
                        }

                        GUI.backgroundColor = prevColor;
                    }
                }

                CheatGui.Space(ref cursor, space);
                CheatGui.Label(ref cursor, isRenderPass, "Rewards will be given sequentially from the first entry to the last (Already unlocked rewards will be skipped)", labelStyle: CheatGui.CheatGUILabelStyle.MiniLabel);
                // Input that isn't an integer resets the stored amount to 0.
                if (int.TryParse(CheatGui.InputField(ref cursor, isRenderPass, collectionHandlersLookup[gameCollectionHandler_Rewards].amountToAdd.ToString(), "Specify amount to progress:"), out int amountToAdd))
                {
                    collectionHandlersLookup[gameCollectionHandler_Rewards].amountToAdd = amountToAdd;
                }
                else
                {
                    collectionHandlersLookup[gameCollectionHandler_Rewards].amountToAdd = 0;
                }

                if (CheatGui.Button(ref cursor, isRenderPass, "Add specified number of rewards"))
                {
                    int controlledAmountToAdd = collectionHandlersLookup[gameCollectionHandler_Rewards].amountToAdd;
                    // Walks the rewards in list order through at most Border entries and grants
                    // only missing ones, counting grants in j. With a Border of 5 and an amount of
                    // 2, where rewards 0 and 1 are owned, rewards 2 and 3 are granted.
                    for(int i = 0, j = 0; i < gameCollection.Border && j < controlledAmountToAdd; ++i)
                    {
                        string reward = rewards[i];

                        if (!rewardProfile.HasReward(reward))
                        {
                            rewardProfile.Reward(reward);
                            ++j;
                        }
                    }
                }

                if (CheatGui.Button(ref cursor, isRenderPass, "Remove all rewards"))
                {
                    // Deletes each listed reward, owned or not.
                    foreach(var reward in rewards)
                    {
                        rewardProfile.DEBUGONLY_DeleteRewared(reward, true);
                    }
                }

                CheatGui.Space(ref cursor, space);
            }
            finally
            {
                // Runs even if drawing throws, so later entries keep the right indent.
                cursor.Indent(-20);
            }
        }
    }

    private string GetCollectionEntryName(GameCollectionHandler_Rewards gameCollectionHandler_Rewards)
    {
        // The collection id serves both as the label and as the filter key.
        return gameCollectionHandler_Rewards.Collection.CollectionId;
    }
}
