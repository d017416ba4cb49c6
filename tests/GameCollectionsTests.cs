/*
 * Checks that a Progress collection over four Threshold sub-collections follows how many of them
 * are completed. It also checks that two visibility components, bound to the set by name, switch a
 * progress bar and a completion badge. Collections are ScriptableObject instances whose private
 * fields are written through Collection.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZALVETIA.GameCollections;

namespace Tests
{
    public class GameCollectionsTests : TestBase
    {
        static GameCollection Collection(string id, GameCollection.CollectionType type, int border)
        {
            var collection = ScriptableObject.CreateInstance<GameCollection>();
            Set(collection, "_collectionId", id);
            Set(collection, "_type", type);
            Set(collection, "_border", border);
            return collection;
        }

        [Fact] // J16
        public void ProgressAndCompletionFollowCollectedItemsAndTheVisibilityShowsIt()
        {
            var items = new List<GameCollection>();
            for (int i = 0; i < 4; i++)
            {
                items.Add(Collection("Minifigure" + i, GameCollection.CollectionType.Threshold, 1));
            }
            // The set's border of 4 equals its item count.
            var set = Collection("Minifigures", GameCollection.CollectionType.Progress, 4);
            var root = Root("UI");
            Add<GameCollectionHandler_SubGameCollections>(root, "_collection", set, "collections", items,
                "completionType", GameCollectionHandler_SubGameCollections.SubCollectionCompletionType.CompletedSubCollections);
            Add<GameCollectionDefaultValueRootBinding>(root, "_injectName", "Collection", "defaultValue", set);
            var completed = Child(root, "CompletedBadge");
            Add<GameCollectionCompletedVisibility>(completed, "SourceName", "Collection");
            var badge = Child(completed, "Badge");
            var inProgress = Child(root, "InProgress");
            Add<GameCollectionStateVisibility>(inProgress, "SourceName", "Collection");
            var bar = Child(inProgress, "Bar");
            root.SetActive(true);
            Frames(2);
            // No item is collected, so the set has not started and the in-progress bar stays
            // hidden.
            Assert.False(set.Started);
            Assert.False(bar.activeSelf);

            for (int i = 0; i < 3; i++)
            {
                items[i].SetValue(1);
            }
            Frames();
            // Three of the four items are completed, which gives 3 / 4 = 0.75.
            Assert.Equal(0.75f, set.Completion);
            Assert.True(bar.activeSelf);
            Assert.False(badge.activeSelf);

            items[3].SetValue(1);
            Frames();
            // The fourth item completes the set. The badge shows and the in-progress bar hides, so
            // the two visibilities never show together here.
            Assert.True(set.Completed);
            Assert.True(badge.activeSelf);
            Assert.False(bar.activeSelf);
        }
    }
}
