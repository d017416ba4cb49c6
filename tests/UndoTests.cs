/*
 * Checks that undo and redo buttons follow the change history. A UI root holding an event system
 * and two history buttons is activated, then commands that add to a list are performed, and button
 * clicks undo and redo them. Each button's interactable state is checked after every step. The
 * test command returns its own reverse from Perform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Undo;

namespace Tests
{
    public class UndoTests : TestBase
    {
        /// <summary>Adds or removes an item; its reverse does the opposite.</summary>
        class PutCommand : IChangeHistoryCommand
        {
            public List<string> list;
            public string item;
            public bool remove;
            public int GroupIndex { get; set; }

            /// <summary>
            /// Applies the change and returns a command that reverses it: one that adds "a" returns
            /// one that removes "a", and that one returns an adder again.
            /// </summary>
            public IChangeHistoryCommand Perform()
            {
                if (remove) list.Remove(item);
                else list.Add(item);
                return new PutCommand { list = list, item = item, remove = !remove };
            }
        }

        static Button HistoryButton<T>(GameObject parent, UndoRedoInteractable.UndoRedo undoRedo) where T : Component
        {
            var go = Child(parent, typeof(T).Name);
            var button = go.AddComponent<Button>();
            go.AddComponent<T>();
            Add<UndoRedoInteractable>(go, "undoRedo", undoRedo);
            return button;
        }

        static void Click(Button button)
        {
            // The click event is built from EventSystem.current, so the root must hold an active
            // EventSystem first.
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        [Fact] // J15
        public void UndoBothRedoOneWithButtonsFollowingTheHistory()
        {
            // ChangeHistory is static and outlives each test, so it is emptied first or the
            // buttons would not start disabled.
            ChangeHistory.ClearHistory();
            var root = Root("UI");
            root.AddComponent<EventSystem>();
            var undo = HistoryButton<UndoButton>(root, UndoRedoInteractable.UndoRedo.undo);
            var redo = HistoryButton<RedoButton>(root, UndoRedoInteractable.UndoRedo.redo);
            root.SetActive(true);
            Frames(2);
            Assert.False(undo.interactable);
            Assert.False(redo.interactable);

            var bricks = new List<string>();
            ChangeHistory.PerformCommand(new PutCommand { list = bricks, item = "a" });
            ChangeHistory.PerformCommand(new PutCommand { list = bricks, item = "b" }, true);
            Assert.Equal(new[] { "a", "b" }, bricks);
            Assert.True(undo.interactable);
            Assert.False(redo.interactable);

            // Two undos remove "b" and then "a", leaving nothing to undo and both commands to
            // redo.
            Click(undo);
            Click(undo);
            Assert.Empty(bricks);
            Assert.False(undo.interactable);
            Assert.True(redo.interactable);

            // One redo adds back only "a", so there is still something to undo and "b" still to
            // redo.
            Click(redo);
            Assert.Equal(new[] { "a" }, bricks);
            Assert.True(undo.interactable);
            Assert.True(redo.interactable);
        }
    }
}
