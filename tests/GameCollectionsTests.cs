using UnityEngine;
using Xunit;
using ZALVETIA.GameCollections;

namespace Tests
{
    public class GameCollectionsTests : TestBase
    {
        [Fact] // J16
        public void ProgressAndCompletionFollowCollectedItemsAndTheVisibilityShowsIt()
        {
            var collection = ScriptableObject.CreateInstance<GameCollection>();
            Set(collection, "_collectionId", "Minifigures");
            Set(collection, "_border", 4);
            var root = Root("UI");
            Add<GameCollectionDefaultValueRootBinding>(root, "_injectName", "Collection", "defaultValue", collection);
            var completed = Child(root, "CompletedBadge");
            Add<GameCollectionCompletedVisibility>(completed, "SourceName", "Collection");
            var badge = Child(completed, "Badge");
            var inProgress = Child(root, "InProgress");
            Add<GameCollectionStateVisibility>(inProgress, "SourceName", "Collection");
            var bar = Child(inProgress, "Bar");
            root.SetActive(true);
            Frames(2);
            Assert.False(collection.Started);
            Assert.False(bar.activeSelf);

            collection.SetValue(3);
            Frames();
            Assert.Equal(0.75f, collection.Completion);
            Assert.True(bar.activeSelf);
            Assert.False(badge.activeSelf);

            collection.SetValue(5);
            Frames();
            Assert.True(collection.Completed);
            Assert.True(badge.activeSelf);
            Assert.False(bar.activeSelf);
        }
    }
}
