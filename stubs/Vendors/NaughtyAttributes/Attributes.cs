// Stand-in for NaughtyAttributes (namespace NaughtyAttributes): the inspector attributes the
// project puts on its fields and methods. They only carry their arguments; nothing draws them,
// as there is no inspector.
using System;

namespace NaughtyAttributes
{
    public enum EColor { Clear, White, Black, Gray, Red, Pink, Orange, Yellow, Green, Blue, Indigo, Violet }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string CallbackName { get; }
        public OnValueChangedAttribute(string callbackName) { CallbackName = callbackName; }
    }

    /// <summary>
    /// NaughtyAttributes' drawer attributes such as this derive from Unity's PropertyAttribute;
    /// these all derive from plain Attribute, so Unity attaches no property drawer to any of them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ProgressBarAttribute : Attribute
    {
        public string Name { get; }
        public float MaxValue { get; }
        public EColor Color { get; }
        public ProgressBarAttribute(string name, float maxValue, EColor color = EColor.Blue) { Name = name; MaxValue = maxValue; Color = color; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSliderAttribute : Attribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }
        public MinMaxSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ShowAssetPreviewAttribute : Attribute
    {
        public int Width { get; }
        public int Height { get; }
        public ShowAssetPreviewAttribute(int width = 64, int height = 64) { Width = width; Height = height; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredAttribute : Attribute
    {
        public string Message { get; }
        public RequiredAttribute(string message = null) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; }
        public ButtonAttribute(string text = null) { Text = text; }
    }

    /// <summary>
    /// Only the single-condition form is here; the library also takes several conditions joined by
    /// an operator, and an enum field with a value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition { get; }
        public ShowIfAttribute(string condition) { Condition = condition; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class BoxGroupAttribute : Attribute
    {
        public string Name { get; }
        public BoxGroupAttribute(string name = "") { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DropdownAttribute : Attribute
    {
        public string ValuesName { get; }
        public DropdownAttribute(string valuesName) { ValuesName = valuesName; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class AllowNestingAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class ReorderableListAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class ResizableTextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SceneAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SortingLayerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TagAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class ExpandableAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class ShowNativePropertyAttribute : Attribute { }
}
