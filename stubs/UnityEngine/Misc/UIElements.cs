// Stand-in for the part of UnityEngine.UIElements that is called: a VisualElement's scheduler. No panel exists, so scheduled items are held and never run.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public class VisualElement
    {
        private sealed class ScheduledItem : IVisualElementScheduledItem
        {
            internal Action action;
            internal long delayMs;
            internal long intervalMs;
            internal long durationMs;
            internal Func<bool> stopCondition;

            public VisualElement element { get; internal set; }
            public bool isActive { get; private set; } = true;
            public void Resume() { isActive = true; }
            public void Pause() { isActive = false; }
            /// <summary>
            /// StartingIn, Every, Until and ForDuration only store their values, which nothing
            /// reads, so they change no behavior, and Pause and Resume only flip isActive.
            /// </summary>
            public IVisualElementScheduledItem StartingIn(long delay) { delayMs = delay; return this; }
            public IVisualElementScheduledItem Every(long interval) { intervalMs = interval; return this; }
            public IVisualElementScheduledItem Until(Func<bool> condition) { stopCondition = condition; return this; }
            public IVisualElementScheduledItem ForDuration(long duration) { durationMs = duration; return this; }
        }

        private sealed class Scheduler : IVisualElementScheduler
        {
            private readonly VisualElement _owner;
            internal readonly List<ScheduledItem> items = new List<ScheduledItem>();

            internal Scheduler(VisualElement owner)
            {
                _owner = owner;
            }

            public IVisualElementScheduledItem Execute(Action updateEvent)
            {
                var item = new ScheduledItem { action = updateEvent, element = _owner };
                items.Add(item);
                return item;
            }
        }

        private Scheduler _scheduler;

        public IVisualElementScheduler schedule => _scheduler ?? (_scheduler = new Scheduler(this));

        public string name { get; set; }
    }
}
