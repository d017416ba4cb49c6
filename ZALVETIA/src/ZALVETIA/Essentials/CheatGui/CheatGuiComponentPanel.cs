/*
 * Draws a scrollable immediate-mode panel of components gathered from tagged game objects.
 * Components are grouped by type and filtered by a search field, and each can fold out to show its
 * fields, properties, invokable methods, custom content and nested subcomponents.
 * FindCheatableComponents must run before Draw shows anything, and ClearCheatableComponents puts
 * the panel back into its "No components found" state. Each Draw first measures the total content
 * height with the Get...Height methods, which read the same isFoldedOuts dictionary as the Draw...
 * methods, so the scroll view's content rect follows the current fold state. Field and property
 * values are read during drawing and cached as strings, and the height pass of the next frame
 * measures those cached strings.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui {
	/// <summary>
	/// The ICheatGuiTabPanel members are implemented explicitly, so callers reach Draw, the scroll
	/// members and ScreenRect only through the interface.
	/// </summary>
	public class CheatGuiComponentPanel : ICheatGuiTabPanel {
		/// <summary>
		/// One GUIContent is shared by the group headers, component headers and method buttons. Its
		/// text is overwritten before each use, so its value is only meaningful right after it is
		/// set.
		/// </summary>
		private GUIContent content = new GUIContent();
		/// <summary>
		/// Holds fold state across frames. Keys are a type's ToString for groups, a component key
		/// for components, and "parentKey_childKey" for subcomponents. A missing key reads as
		/// false, which means collapsed.
		/// </summary>
		private Dictionary<string, bool> isFoldedOuts = new Dictionary<string, bool>();
		private Vector2 scrollPosition;
		private SearchField searchField = new SearchField();
		/// <summary>
		/// Stores the panel rect passed to the last Draw, before the search field's height is
		/// removed from it.
		/// </summary>
		private Rect screenRect;
		/// <summary>
		/// Stays null until FindCheatableComponents runs and again after ClearCheatableComponents.
		/// Draw checks for null and shows a placeholder label.
		/// </summary>
		private CheatableComponent[] components;
		internal CheatableGameObjectFinder cheatableGameObjectFinder;
		private CheatGui cheatGui;

		public CheatGuiComponentPanel(CheatGui cheatGui) {
			this.cheatGui = cheatGui;
		}

		/// <summary>
		/// Builds a new finder from the tags and flattens every cheatable component of the found
		/// objects into one array. The array is sorted by type name, then title. GroupBy keeps
		/// first-occurrence order, so this sort makes groups appear alphabetically by type and
		/// members by title.
		/// </summary>
		public void FindCheatableComponents(List<string> cheatableGameObjectTags) {
			cheatableGameObjectFinder = new CheatableGameObjectFinder(cheatableGameObjectTags);

			this.components = cheatableGameObjectFinder.GetCheatableGameObjects()
				.SelectMany(x => x.cheatableComponents)
				.OrderBy(x => x.type.ToString())
				.ThenBy(x => x.title)
				.ToArray();
		}

		Vector2 ICheatGuiTabPanel.ScrollPosition => scrollPosition;

		Rect ICheatGuiTabPanel.ScreenRect => screenRect;

		/// <summary>
		/// Returns the cursor advanced past the search field and the full content height, not just
		/// the visible part of the scroll view.
		/// </summary>
		Cursor ICheatGuiTabPanel.Draw(Cursor cursor, Rect panel, bool isTouch,
										ref int scrollFinger, ref Vector2 scrollStartFingerPos, ref bool fingerScrolled) {
			if (components == null) {
				GUI.Label(cursor.Allocate(CheatGui.lineHeight), "No components found", CheatGui.propertyStyle);
				return cursor;
			}
			screenRect = panel;
			// Shrinks the scroll area so it starts below the search field, with 3 units of padding
			// between them.
			panel.yMin += searchField.Height + 3;
			searchField.Draw(ref cursor);
			float contentWidth = panel.width;
			// Measured before anything is drawn, so a foldout toggled during this Draw changes the
			// content size only on the next frame.
			Vector2 contentSize = GetContentSize(contentWidth);
			Rect contentRect = new Rect(0, 0, contentSize.x, contentSize.y);
			bool wasEnabled = GUI.enabled;
			// Touch input uses the custom finger-driven scroll view. While a finger drag is in
			// progress, GUI.enabled is turned off so controls under the finger do not react.
			if (isTouch) {
				scrollPosition = CheatGui.TouchScrollView(panel, scrollPosition, contentRect,
															ref scrollFinger, ref scrollStartFingerPos, ref fingerScrolled);
				GUI.enabled = !fingerScrolled;
			} else {
				scrollPosition = GUI.BeginScrollView(panel, scrollPosition, contentRect);
			}
			// Inside the scroll view, layout starts at y 0. The outer cursor, which already
			// includes the search field, is kept so its y can be added back at the end.
			Cursor startCursor = cursor;
			cursor.y = 0;
			cursor.Indent(20);
			// Regroups the components on every frame and stores each component's group on it
			// before DrawComponent reads IsInSingleElementGroup.
			var typeGroups = GroupByType(components);
			foreach (IGrouping<Type, CheatableComponent> group in typeGroups) {
				//skip groups that have no components matching the search
				if (!group.Any(c => IsMatchingSearch(c, searchField))) {
					continue;
				}
				// A type with only one component gets no group header; that component is drawn
				// directly with its own type header.
				if (group.Count() == 1) {
					CheatableComponent component = group.First();
					cursor = DrawComponent(cursor, component);
				} else {
					// DrawGroupHeader returns the group's toggled fold state, and members are
					// drawn only while the group is expanded.
					if (DrawGroupHeader(ref cursor, group)) {
						cursor.Indent(20);
						foreach (CheatableComponent component in group) {
							//skip components that don't match the search
							if (!IsMatchingSearch(component, searchField)) {
								continue;
							}
							cursor = DrawComponent(cursor, component);
						}
						cursor.Indent(-20);
					}
					// Spacing is added after every multi-member group, collapsed or not.
					// GetComponentsHeight adds the same amount.
					cursor.Allocate(CheatGui.SPACE_INBETWEEN_COMPONENTS);
				}
			}

			cursor.Indent(-20);
			GUI.enabled = wasEnabled;
			GUI.EndScrollView();
			// cursor.y here is the height used inside the scroll view. Adding the saved starting y
			// gives the caller a position below all content.
			cursor.y = startCursor.y + cursor.y;
			return cursor;
		}

		/// <summary>
		/// Uses the type's ToString as the key and writes the toggle result back, so a click takes
		/// effect for both the height pass and the drawing of the next frame.
		/// </summary>
		private bool DrawGroupHeader(ref Cursor cursor, IGrouping<Type, CheatableComponent> group) {
			string itemKey = group.Key.ToString();
			isFoldedOuts.TryGetValue(itemKey, out bool isFoldedOut);
			string isFoldedOutPrefix = CheatGui.GetFoldoutPrefix(isFoldedOut);
			content.text = isFoldedOutPrefix + "\t" + itemKey;
			isFoldedOut = GUI.Toggle(cursor.Allocate(CheatGui.toggleSize), isFoldedOut, content, CheatGui.ComponentBackground);
			isFoldedOuts[itemKey] = isFoldedOut;
			return isFoldedOut;
		}

		/// <summary>
		/// Matches case-insensitively on a substring of the type name first, then of the title, and
		/// an empty search matches everything. For example, the search "Health" matches the type
		/// "PlayerHealth" because "playerhealth" contains "health". A component whose type does not
		/// match and whose title is null or empty never matches.
		/// </summary>
		private static bool IsMatchingSearch(CheatableComponent component, SearchField searchField) {
			if (searchField.IsEmpty) {
				return true;
			}
			string searchString = searchField.Text.ToLowerInvariant();
			if (component.type.ToString().ToLowerInvariant().Contains(searchString)) {
				return true;
			}
			string title = component.title;
			if (string.IsNullOrEmpty(title)) {
				return false;
			}
			return title.ToLowerInvariant().Contains(searchString);
		}

		/// <summary>
		/// GroupBy is deferred, so the caller's own foreach builds the grouping again. The groups
		/// stored on the components come from the loop here and have the same keys and members.
		/// </summary>
		private static IEnumerable<IGrouping<Type, CheatableComponent>> GroupByType(CheatableComponent[] components) {
			var groups = components.GroupBy(c => c.type);
			foreach (IGrouping<Type, CheatableComponent> group in groups) {
				foreach (CheatableComponent component in group) {
					component.group = group;
				}
			}
			return groups;
		}

		/// <summary>
		/// Follows the loop in Draw with the same skip rules. A single-member group adds only its
		/// component's height. A larger group adds a toggle header, its matching members if
		/// expanded, and the group spacing. This measurement and the drawing are separate code, so
		/// a layout change in one needs a matching change in the other.
		/// </summary>
		private float GetComponentsHeight(CheatableComponent[] components) {
			float height = 0;
			var typeGroups = GroupByType(components);
			foreach (IGrouping<Type, CheatableComponent> group in typeGroups) {
				//skip groups that have no components matching the search
				if (!group.Any(c => IsMatchingSearch(c, searchField))) {
					continue;
				}
				if (group.Count() == 1) {
					CheatableComponent component = group.First();
					height += GetComponentHeight(component);
				} else {
					string itemKey = group.Key.ToString();
					isFoldedOuts.TryGetValue(itemKey, out bool isFoldedOut);
					height += CheatGui.toggleSize;
					if (isFoldedOut) {
						foreach (CheatableComponent component in group) {
							//skip components that don't match the search
							if (!IsMatchingSearch(component, searchField)) {
								continue;
							}
							height += GetComponentHeight(component);
						}
					}
					height += CheatGui.SPACE_INBETWEEN_COMPONENTS;
				}
			}
			return height;
		}

		/// <summary>
		/// Builds the fold key the same way DrawComponent does, so both read the same state. For
		/// example, a subcomponent titled "Stats" under a Unity object with instance ID 1234 uses
		/// the key "1234_Stats". The height is one header toggle, plus the foldout body if
		/// expanded, plus the component spacing.
		/// </summary>
		private float GetComponentHeight(CheatableComponent component, string keyPrefix = "") {
			float height = 0;
			string key = keyPrefix == "" ?
							GetIsFoldedOutsKey(component) :
							$"{keyPrefix}_{GetIsFoldedOutsKey(component)}";
			isFoldedOuts.TryGetValue(key, out bool isFoldedOut);
			if (component.IsInSingleElementGroup) {
				height += GetHeaderHeight(component);
			}
			else {
				height += GetHeaderHeightForGroupedComponent();
			}
			if (isFoldedOut) {
				height += GetComponentFoldoutHeight(component, key);
			}
			height += CheatGui.SPACE_INBETWEEN_COMPONENTS;
			return height;
		}

		/// <summary>
		/// The body is padded by one spacing at the top and one at the bottom. Each section adds
		/// its items plus one spacing between neighbouring items, and one more spacing when a later
		/// section is non-empty. Example with spacing 5: two fields of height 20 and one method
		/// give 10 + 5 + 40 + 5 + method height. An empty component measures 0, and a null object
		/// measures one line for its "null" label.
		/// </summary>
		private float GetComponentFoldoutHeight(CheatableComponent component, string foldoutKey) {
			if (component.cObject == null) {
				return CheatGui.lineHeight;
			}
			int fieldCount = component.fields.Count;
			int propertyCount = component.properties.Count;
			int methodCount = component.methods.Count;
			int customContentCount = component.customContents.Count;
			int subComponentCount = component.subComponents.Count;
			if (fieldCount + propertyCount + methodCount + customContentCount + subComponentCount > 0) {
				float height = CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES * 2;

				//Fields
				height += Mathf.Max(0, fieldCount - 1) * CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				foreach (DisplayableField field in component.fields) {
					height += GetFieldHeight(component, field);
				}
				if (fieldCount > 0 && propertyCount + methodCount + customContentCount + subComponentCount > 0) {
					height += CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				}

				//Properties
				height += Mathf.Max(0, propertyCount - 1) * CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				foreach (DisplayableProperty property in component.properties) {
					height += GetPropertyHeight(component, property);
				}
				if (propertyCount > 0 && methodCount + customContentCount + subComponentCount > 0) {
					height += CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				}

				//Methods
				height += Mathf.Max(0, methodCount - 1) * CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				foreach (InvokableMethod method in component.methods) {
					height += GetMethodHeight(method);
				}
				if (methodCount > 0 && customContentCount + subComponentCount > 0) {
					height += CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				}

				//Custom Contents
				height += Mathf.Max(0, customContentCount - 1) * CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				foreach (CustomContent customContent in component.customContents) {
					height += GetCustomContentHeight(component, customContent);
				}
				if (customContentCount > 0 && subComponentCount > 0) {
					height += CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				}

				//SubComponents
				height += Mathf.Max(0, subComponentCount - 1) * CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				foreach (CheatableComponent subComponent in component.subComponents) {
					// Subcomponents are measured with this component's key as their prefix, which
					// matches the recursive DrawComponent call.
					height += GetComponentHeight(subComponent, foldoutKey);
				}
				return height;
			}
			return 0;
		}

		/// <summary>
		/// Unity objects are keyed by instance ID, null objects by an empty string, and any other
		/// object by its title. Plain objects with the same title therefore share one fold state.
		/// </summary>
		private static string GetIsFoldedOutsKey(CheatableComponent component) {
			if (component.cObject is UnityEngine.Object cObjectAsUnityObject) {
				return cObjectAsUnityObject.GetInstanceID().ToString();
			}
			else if (component.cObject == null) {
				return "";
			}
			return component.title;
		}

		/// <summary>
		/// Draws the header first, even for null objects. Then, if the component is expanded and
		/// has anything to show, it draws a background box and the sections in the order fields,
		/// properties, methods, custom contents, subcomponents.
		/// </summary>
		private Cursor DrawComponent(Cursor cursor, CheatableComponent component, string keyPrefix = "") {
			string key = keyPrefix == "" ? 
							GetIsFoldedOutsKey(component) : 
							$"{keyPrefix}_{GetIsFoldedOutsKey(component)}";
			isFoldedOuts.TryGetValue(key, out bool isFoldedOut);
			if (component.IsInSingleElementGroup) {
				cursor = DrawHeader(cursor, component, key, isFoldedOut);
			}
			else {
				cursor = DrawHeaderForGroupedComponent(cursor, component, key, isFoldedOut);
			}
			if (component.cObject == null) {
				GUI.Label(cursor.Allocate(CheatGui.lineHeight), "null", CheatGui.propertyStyle);
				return cursor;
			}
			int fieldCount = component.fields.Count;
			int propertyCount = component.properties.Count;
			int methodCount = component.methods.Count;
			int customContentCount = component.customContents.Count;
			int subComponentCount = component.subComponents.Count;
			if (fieldCount + propertyCount + methodCount + customContentCount + subComponentCount > 0 && isFoldedOut) {
				// The precomputed body height sets where the background box ends, so the box is
				// drawn before the rows it sits behind.
				float height = GetComponentFoldoutHeight(component, key);
				float boxYMax = cursor.y + height;
				int indent = 20 + component.depth * 10;
				cursor.Indent(indent);
				GUI.Box(cursor.Background(boxYMax), GUIContent.none, CheatGui.ComponentBackground);
				cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
				cursor.Indent(indent);
				cursor.width -= indent;
				for (int i = 0; i < fieldCount; i++) {
					DisplayableField field = component.fields[i];
					cursor = DrawField(cursor, component, field);
					if (i < fieldCount - 1) {
						cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
					}
				}
				if (fieldCount > 0 && propertyCount + methodCount + customContentCount > 0) {
					cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
				}
				for (int i = 0; i < propertyCount; i++) {
					DisplayableProperty property = component.properties[i];
					cursor = DrawProperty(cursor, component, property);
					if (i < propertyCount - 1) {
						cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
					}
				}
				if (propertyCount > 0 && methodCount + customContentCount > 0) {
					cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
				}
				for (int i = 0; i < methodCount; i++) {
					InvokableMethod method = component.methods[i];
					cursor = DrawMethod(cursor, component, method);
					if (i < methodCount - 1) {
						cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
					}
				}
				if (methodCount > 0 && customContentCount > 0) {
					cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
				}
				for (int i = 0; i < customContentCount; i++) {
					CustomContent customContent = component.customContents[i];
					// Custom content methods draw themselves. They receive the cursor and true as
					// the draw flag and return the advanced cursor.
					cursor = CallCustomContentFunction(component.cObject,customContent, cursor, true);
					if (i < customContentCount - 1) {
						cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
					}
				}
				for (int i = 0; i < subComponentCount; i++) {
					// Recurses with this component's key as the prefix, so the same subcomponent
					// object under two different parents keeps separate fold states.
					cursor = DrawComponent(cursor, component.subComponents[i], key);
				}

				cursor.Indent(-indent);
				cursor.width += indent;
				cursor.Indent(-indent);
				cursor.Allocate(CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES);
			}
			cursor.Allocate(CheatGui.SPACE_INBETWEEN_COMPONENTS);
			return cursor;
		}

		/// <summary>
		/// Fold states in isFoldedOuts are kept, so components found again later reopen as they
		/// were.
		/// </summary>
		public void ClearCheatableComponents() {
			this.components = null;
		}

		/// <summary>
		/// A custom content method with fewer than two parameters receives only the first argument,
		/// the cursor. Otherwise it also receives the second, the draw flag. Its return value is
		/// cast to Cursor, so every such method must return one.
		/// </summary>
		private static Cursor CallCustomContentFunction(object cObject, CustomContent customContent, object argument1, object argument2) {
			MethodInfo methodInfo = customContent.methodInfo;
			if (methodInfo.GetParameters().Length < 2) {
				return (Cursor)methodInfo.Invoke(cObject, new[] { argument1 });
			}
			return (Cursor)methodInfo.Invoke(cObject, new[] { argument1, argument2 });
		}

		/// <summary>
		/// Both header kinds are one toggle tall, matching the single toggle that DrawHeader and
		/// DrawHeaderForGroupedComponent each allocate.
		/// </summary>
		private float GetHeaderHeight(CheatableComponent component) {
			return CheatGui.toggleSize;
		}

		private float GetHeaderHeightForGroupedComponent() {
			return CheatGui.toggleSize;
		}

		private Cursor DrawHeader(Cursor cursor, CheatableComponent component, string key, bool isFoldedOut) {
			string isFoldedOutPrefix = CheatGui.GetFoldoutPrefix(isFoldedOut);
			// The label reads prefix, tab, type name, and then a tab and the title in brackets
			// when the title is not blank, for example "\tPlayerHealth\t[Main]" after the prefix.
			content.text = string.Format("{0}\t{1}", isFoldedOutPrefix, component.type);
			if (!string.IsNullOrWhiteSpace(component.title)) {
				content.text += "\t[" + component.title + "]";
			}
			isFoldedOuts[key] = GUI.Toggle(cursor.Allocate(CheatGui.toggleSize), isFoldedOut, content, CheatGui.ComponentBackground);
			return cursor;
		}

		/// <summary>
		/// Grouped components show only their title, because the group header above them already
		/// shows the type.
		/// </summary>
		private Cursor DrawHeaderForGroupedComponent(Cursor cursor, CheatableComponent component, string key, bool isFoldedOut) {
			string isFoldedOutPrefix = CheatGui.GetFoldoutPrefix(isFoldedOut);
			string title = component.title;
			content.text = isFoldedOutPrefix + "\t" + title;
			isFoldedOuts[key] = GUI.Toggle(cursor.Allocate(CheatGui.toggleSize), isFoldedOut, content, CheatGui.ComponentBackground);
			return cursor;
		}

		/// <summary>
		/// Uses the value string cached by the last DrawField. A bool takes one toggle. Any other
		/// type takes one line per text line, but at least a button's height when writable.
		/// Example: "a\nb\nc" with lineHeight 20 needs 60, and a one-line writable value with
		/// buttonHeight 30 needs 30.
		/// </summary>
		private float GetFieldHeight(CheatableComponent component, DisplayableField field) {
			Type fieldType = field.field.FieldType;
			float height = 0;
			string returnValueAsString = field.returnValueOfLastCall;
			int lineCount = returnValueAsString.Count(c => c == '\n') + 1;
			bool isWritable = field.attribute.isWritable;
			if (fieldType == typeof(bool)) {
				height += CheatGui.toggleSize;
			}
			else {
				height += Mathf.Max(CheatGui.lineHeight * lineCount, isWritable ? CheatGui.buttonHeight : 0);
			}
			return height;
		}

		private float GetPropertyHeight(CheatableComponent component, DisplayableProperty property) {
			Type propertyType = property.property.PropertyType;
			float height = 0;
			string returnValueAsString = property.returnValueOfLastCall;
			int lineCount = returnValueAsString.Count(c => c == '\n') + 1;
			// GetSetMethod(true) also returns non-public setters, so a private setter counts.
			// Writing still needs the attribute's isWritable flag.
			bool hasSetter = property.property.GetSetMethod(true) != null;
			bool isWritable = property.attribute.isWritable && hasSetter;
			if (propertyType == typeof(bool)) {
				height += CheatGui.toggleSize;
			}
			else {
				height += Mathf.Max(CheatGui.lineHeight * lineCount, isWritable ? CheatGui.buttonHeight : 0);
			}
			return height;
		}

		/// <summary>
		/// Reads the field through reflection on every draw and caches its string form, which is
		/// empty for null, for the next height pass. A bool is drawn as a toggle that is disabled
		/// when the field is read-only, and the field is written only when the toggle changes.
		/// </summary>
		private Cursor DrawField(Cursor cursor, CheatableComponent component, DisplayableField field) {
			object fieldValue = field.field.GetValue(component.cObject);
			field.returnValueOfLastCall = fieldValue == null ? "" : StringObjectConverter.ConvertObject(fieldValue);
			Type fieldType = field.field.FieldType;
			bool isWritable = field.attribute.isWritable;
			string fieldValueAsString = field.returnValueOfLastCall;
			string fieldName = field.field.Name;
			int lineCount = fieldValueAsString.Count(c => c == '\n') + 1;
			if (fieldType == typeof(bool)) {
				bool wasEnabled = GUI.enabled;
				GUI.enabled = isWritable;
				// The toggle starts on only when the converted string equals bool.TrueString.
				bool value = fieldValueAsString == bool.TrueString;
				bool result = CheatGui.Toggle(ref cursor, true, value, fieldName, "");
				if (isWritable && value != result) {
					field.field.SetValue(component.cObject, result);
				}
				GUI.enabled = wasEnabled;
			}
			else {
				Rect propertyRect = cursor.Allocate(Mathf.Max(CheatGui.lineHeight * lineCount, isWritable ? CheatGui.buttonHeight : 0));
				float headerLabelWidth = CheatGui.propertyHeaderStyle.CalcSize(new GUIContent(fieldName)).x;
				float labelWidth = headerLabelWidth;
				float propertyLabelWidth = 0;
				float propertyTextFieldWidth = 0;
				// Writable rows split the width after two spacings into a name column capped at a
				// third, a one-third input, and a value label taking the rest. Example: cursor
				// width 310 and spacing 5 give 300. A natural name width of 150 is cut to 99, the
				// input gets 99 and the value gets 102. Read-only rows cap the name at half of
				// width minus one spacing.
				if (isWritable) {
					float width = cursor.width - CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES * 2;
					headerLabelWidth = Mathf.Min(headerLabelWidth, width * 0.33f);
					propertyTextFieldWidth = width * 0.33f;
					propertyLabelWidth = width - headerLabelWidth - propertyTextFieldWidth;
				}
				else {
					float width = cursor.width - CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
					headerLabelWidth = Mathf.Min(headerLabelWidth, width * 0.5f);
					propertyLabelWidth = width - headerLabelWidth;
				}
				// The header font shrinks in proportion to how much the name column was cut, down
				// to 40 percent. In the example above, 99/150 gives 0.66, so a font size of 14
				// becomes 9. The size is restored after the label because the style is shared.
				float widthRatio = Mathf.Clamp(headerLabelWidth / labelWidth, 0.4f, 1);
				//set font size to be in the rect
				int previousFontSize = CheatGui.propertyHeaderStyle.fontSize;
				CheatGui.propertyHeaderStyle.fontSize = Mathf.FloorToInt(CheatGui.propertyHeaderStyle.fontSize * widthRatio);
				GUI.Label(new Rect(propertyRect.x, propertyRect.y, headerLabelWidth, propertyRect.height), fieldName, CheatGui.propertyHeaderStyle);
				CheatGui.propertyHeaderStyle.fontSize = previousFontSize;
				propertyRect.x += headerLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				propertyRect.width -= headerLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				GUI.Label(new Rect(propertyRect.x, propertyRect.y, propertyLabelWidth, propertyRect.height), fieldValueAsString, CheatGui.propertyStyle);
				if (isWritable) {
					propertyRect.x += propertyLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
					propertyRect.width -= propertyLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
					// Enums are edited by cycling names with ">". If writeValue matches no name,
					// as when it starts empty, index 0 is used and written back. "Set" parses the
					// shown name into the enum value.
					if(fieldType.IsEnum) {
						string[] options = Enum.GetNames(fieldType);
						int currentOption = 0;
						for (int i = 0; i < options.Length; i++) {
							if (options[i] == field.writeValue) {
								currentOption = i;
								break;
							}
						}
						float nextEnumValueButtonWidth = cheatGui.nextEnumValueButtonWidth;
						float inputFieldWidth = propertyRect.width - nextEnumValueButtonWidth * 2;
						GUI.Label(new Rect(propertyRect.x, propertyRect.y, inputFieldWidth, propertyRect.height), field.writeValue, CheatGui.textFieldStyle);
						propertyRect.x += inputFieldWidth;
						if (GUI.Button(new Rect(propertyRect.x, propertyRect.y, nextEnumValueButtonWidth, propertyRect.height), ">", CheatGui.buttonStyle)) {
							currentOption = (currentOption + 1) % options.Length;
						}
						field.writeValue = options[currentOption];
						propertyRect.x += nextEnumValueButtonWidth;
						if (GUI.Button(new Rect(propertyRect.x, propertyRect.y, nextEnumValueButtonWidth, propertyRect.height), "Set", CheatGui.buttonStyle)) {
							object newValue = Enum.Parse(fieldType, field.writeValue);
							field.field.SetValue(component.cObject, newValue);
						}
					}
					else {

						// The Set button reuses the enum button width. Strings get a multi-line
						// TextArea and other types a single-line TextField. The typed text is
						// converted only when Set is pressed.
						float buttonWidth = cheatGui.nextEnumValueButtonWidth;
						float inputFieldWidth = propertyRect.width - buttonWidth;
						if (fieldType == typeof(string)) {
							field.writeValue = GUI.TextArea(new Rect(propertyRect.x, propertyRect.y, inputFieldWidth, propertyRect.height), field.writeValue, CheatGui.textFieldStyle);
						}
						else {
							field.writeValue = GUI.TextField(new Rect(propertyRect.x, propertyRect.y, inputFieldWidth, propertyRect.height), field.writeValue, CheatGui.textFieldStyle);
						}
						propertyRect.x += inputFieldWidth;
						if (GUI.Button(new Rect(propertyRect.x, propertyRect.y, buttonWidth, propertyRect.height), "Set", CheatGui.buttonStyle)) {
							object newValue = StringObjectConverter.ConvertString(field.writeValue, fieldType);
							field.field.SetValue(component.cObject, newValue);
						}
					}
				}
			}
			return cursor;
		}

		private Cursor DrawProperty(Cursor cursor, CheatableComponent component, DisplayableProperty property) {
			// Calls the getter every draw, including a non-public one, and caches its string form
			// as DrawField does for fields.
			object propertyValue = property.property.GetGetMethod(true).Invoke(component.cObject, new object[] { });
			property.returnValueOfLastCall = propertyValue == null ? "" : StringObjectConverter.ConvertObject(propertyValue);
			Type propertyType = property.property.PropertyType;
			MethodInfo setMethod = property.property.GetSetMethod(true);
			bool hasSetter = setMethod != null;
			bool isWritable = property.attribute.isWritable && hasSetter;
			string propertyValueAsString = property.returnValueOfLastCall;
			string propertyName = property.property.Name;
			int lineCount = propertyValueAsString.Count(c => c == '\n') + 1;
			if (propertyType == typeof(bool)) {
				bool wasEnabled = GUI.enabled;
				GUI.enabled = isWritable;
				bool value = propertyValueAsString == bool.TrueString;
				bool result = CheatGui.Toggle(ref cursor, true, value, propertyName, "");
				if (isWritable && value != result) {
					setMethod.Invoke(component.cObject, new object[] { result });
				}
				GUI.enabled = wasEnabled;
			}
			else {
				Rect rect = cursor.Allocate(Mathf.Max(CheatGui.lineHeight * lineCount, isWritable ? CheatGui.buttonHeight : 0));
				float headerLabelWidth = CheatGui.propertyHeaderStyle.CalcSize(new GUIContent(propertyName)).x;
				float labelWidth = headerLabelWidth;
				float propertyLabelWidth = 0;
				float propertyTextFieldWidth = 0;
				if (isWritable) {
					float width = cursor.width - CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES * 2;
					headerLabelWidth = Mathf.Min(headerLabelWidth, width * 0.33f);
					propertyTextFieldWidth = width * 0.33f;
					propertyLabelWidth = width - headerLabelWidth - propertyTextFieldWidth;
				}
				else {
					float width = cursor.width - CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
					headerLabelWidth = Mathf.Min(headerLabelWidth, width * 0.5f);
					propertyLabelWidth = width - headerLabelWidth;
				}
				float widthRatio = Mathf.Clamp(headerLabelWidth / labelWidth, 0.4f, 1);
				//set font size to be in the rect
				int previousFontSize = CheatGui.propertyHeaderStyle.fontSize;
				CheatGui.propertyHeaderStyle.fontSize = Mathf.FloorToInt(CheatGui.propertyHeaderStyle.fontSize * widthRatio);
				GUI.Label(new Rect(rect.x, rect.y, headerLabelWidth, rect.height), propertyName, CheatGui.propertyHeaderStyle);
				CheatGui.propertyHeaderStyle.fontSize = previousFontSize;
				rect.x += headerLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				rect.width -= headerLabelWidth + CheatGui.SPACE_INBETWEEN_FIELDS_PROPERTIES;
				GUI.Label(new Rect(rect.x, rect.y, propertyLabelWidth, rect.height), propertyValueAsString, CheatGui.propertyStyle);
				// Unlike DrawField, no spacing is added between the value label and the input that
				// follows.
				rect.x += propertyLabelWidth;
				rect.width -= propertyLabelWidth;
				if (isWritable) {
					if(propertyType.IsEnum) {
						string[] options = Enum.GetNames(propertyType);
						int currentOption = 0;
						for (int i = 0; i < options.Length; i++) {
							if (options[i] == property.writeValue) {
								currentOption = i;
								break;
							}
						}
						float nextEnumValueButtonWidth = cheatGui.nextEnumValueButtonWidth;
						float inputFieldWidth = rect.width - nextEnumValueButtonWidth * 2;
						GUI.Label(new Rect(rect.x, rect.y, inputFieldWidth, rect.height), property.writeValue, CheatGui.textFieldStyle);
						rect.x += inputFieldWidth;
						if (GUI.Button(new Rect(rect.x, rect.y, nextEnumValueButtonWidth, rect.height), ">", CheatGui.buttonStyle)) {
							currentOption = (currentOption + 1) % options.Length;
						}
						property.writeValue = options[currentOption];
						rect.x += nextEnumValueButtonWidth;
						if (GUI.Button(new Rect(rect.x, rect.y, nextEnumValueButtonWidth, rect.height), "Set", CheatGui.buttonStyle)) {
							object newValue = Enum.Parse(propertyType, property.writeValue);
							setMethod.Invoke(component.cObject, new object[] { newValue });
						}
					}
					else {
						float buttonWidth = cheatGui.nextEnumValueButtonWidth;
						float inputFieldWidth = rect.width - buttonWidth;
						if (propertyType == typeof(string)) {
							property.writeValue = GUI.TextArea(new Rect(rect.x, rect.y, inputFieldWidth, rect.height), property.writeValue, CheatGui.textFieldStyle);
						}
						else {
							property.writeValue = GUI.TextField(new Rect(rect.x, rect.y, inputFieldWidth, rect.height), property.writeValue, CheatGui.textFieldStyle);
						}
						rect.x += inputFieldWidth;
						if (GUI.Button(new Rect(rect.x, rect.y, buttonWidth, rect.height), "Set", CheatGui.buttonStyle)) {
							object newValue = StringObjectConverter.ConvertString(property.writeValue, propertyType);
							setMethod.Invoke(component.cObject, new object[] { newValue });
						}
					}
				}
			}
			return cursor;
		}

		/// <summary>
		/// The height is the title line, the invoke button, one button row per argument, and a
		/// result line for non-void methods. Example with lineHeight 20 and buttonHeight 30: two
		/// arguments and an int return give 20 + 30 + 60 + 20 = 130.
		/// </summary>
		private float GetMethodHeight(InvokableMethod method) {
			float height = 0;
			height += CheatGui.lineHeight;
			height += CheatGui.buttonHeight;
			foreach (InvokableMethodArgument argument in method.arguments) { 
				height += CheatGui.buttonHeight; 
			}
			if (method.returnType != typeof(void)) {
				height += CheatGui.lineHeight;
			}
			return height;
		}

		private float GetCustomContentHeight(CheatableComponent component, CustomContent customContent) {
			bool draw = false;
			// Calls the custom content method with a new cursor and draw set to false, and takes
			// the y of the returned cursor as its height. Such methods must therefore advance y
			// without drawing when the flag is false.
			return CallCustomContentFunction(component.cObject, customContent, new Cursor(), draw).y;
		}

		/// <summary>
		/// Draws a title line, then one row per argument, then an invoke button labelled like
		/// "Invoke int Add ( int, float )", then the last result for non-void methods.
		/// </summary>
		private Cursor DrawMethod(Cursor cursor, CheatableComponent component, InvokableMethod method) {
			Rect rect = cursor.Allocate(CheatGui.lineHeight);
			GUI.Label(rect, "Method " + method.methodInfo.Name + ":", CheatGui.headerStyle);
			cursor.Indent(20);

			content.text = "Invoke " + GetBeautifiedTypeName(method.returnType) + " " + method.methodInfo.Name + " ( " +
				string.Join(", ", method.arguments.Select(x => GetBeautifiedTypeName(x.argumentType))) + " )";
			// When the button text is wider than the row, the shared button style is aligned
			// right, so clipping falls on the start of the text. The alignment stays set for later
			// uses of that style.
			if (CheatGui.buttonStyle.CalcSize(content).x > cursor.width) {
				CheatGui.buttonStyle.alignment = TextAnchor.MiddleRight;
			}
			else {
				CheatGui.buttonStyle.alignment = TextAnchor.MiddleCenter;
			}

			foreach (InvokableMethodArgument argument in method.arguments) {
				string argumentFullText = argument.argumentName + " ( " + GetBeautifiedTypeName(argument.argumentType) + " ): \t";
				rect = cursor.Allocate(CheatGui.buttonHeight);
				float widthToAllocate = rect.width;
				// The argument label is shortened one character at a time until its width,
				// including argumentTextFieldSpacing, is at most 75 percent of the row. On a
				// 200-wide row that limit is 150, and the input control gets the rest.
				Func<string, int> CalcLabelWidth = (text) => Mathf.CeilToInt(CheatGui.labelStyle.CalcSize(new GUIContent(text)).x) + cheatGui.argumentTextFieldSpacing;
				int computedLabelWidth = CalcLabelWidth(argumentFullText);
				while (computedLabelWidth > 0.75f * widthToAllocate) {
					argumentFullText = argumentFullText.Substring(0, argumentFullText.Length - 1);
					computedLabelWidth = CalcLabelWidth(argumentFullText);
				}
				GUI.Label(new Rect(rect.xMin, rect.yMin, computedLabelWidth, rect.height), argumentFullText, CheatGui.labelStyle);
				if (argument.argumentType.IsEnum) {
					DrawEnumArgument(argument, rect, computedLabelWidth);
				}
				else if (argument.argumentType == typeof(bool)) {
					DrawBoolArgument(argument, rect, computedLabelWidth);
				}
				else {
					DrawArgument(argument, rect, computedLabelWidth);
				}
			}

			rect = cursor.Allocate(CheatGui.buttonHeight);
			if (GUI.Button(rect, content, CheatGui.buttonStyle)) {
				// Invokes on the component's object with method.Arguments. Only non-void results
				// are converted and stored for display.
				object result = method.methodInfo.Invoke(component.cObject, method.Arguments);
				if (method.returnType != typeof(void)) {
					method.returnValueOfLastCall = StringObjectConverter.ConvertObject(result);
				}
			}

			if (method.returnType != typeof(void)) {
				string returnValue = StringObjectConverter.ConvertObject(method.returnValueOfLastCall);
				// An empty stored result is shown as "Returns ( type )". Any other result is shown
				// as "Returned ( type ):" followed by the value.
				if (returnValue == "") {
					content.text = "Returns ( " + GetBeautifiedTypeName(method.returnType) + " )";
				}
				else {
					content.text = "Returned ( " + GetBeautifiedTypeName(method.returnType) + " ): \t";
				}
				float returnLabelWidth = CheatGui.propertyStyle.CalcSize(content).x;
				rect = cursor.Allocate(CheatGui.lineHeight);
				GUI.Label(new Rect(rect.xMin, rect.yMin, returnLabelWidth, rect.height), content, CheatGui.propertyHeaderStyle);
				GUI.Label(new Rect(rect.xMin + returnLabelWidth, rect.yMin, rect.width - returnLabelWidth, rect.height), returnValue, CheatGui.propertyStyle);
			}

			cursor.Indent(-20);
			return cursor;
		}

		/// <summary>
		/// Free text entered here is kept as argumentString between frames.
		/// </summary>
		void DrawArgument(InvokableMethodArgument argument, Rect rect, int computedLabelWidth) {
			argument.argumentString = GUI.TextField(new Rect(rect.xMin + computedLabelWidth, rect.yMin, rect.width - computedLabelWidth, rect.height), argument.argumentString, CheatGui.textFieldStyle);
		}

		/// <summary>
		/// Cycles the argument through the enum's names. A value that matches no name falls back to
		/// the first name, which is written back immediately.
		/// </summary>
		void DrawEnumArgument(InvokableMethodArgument argument, Rect rect, int computedLabelWidth) {
			string[] options = Enum.GetNames(argument.argumentType);
			int currentOption = 0;
			for (int i = 0; i < options.Length; i++) {
				if (options[i] == argument.argumentString) {
					currentOption = i;
					break;
				}
			}
			float nextEnumValueButtonWidth = cheatGui.nextEnumValueButtonWidth;
			float inputFieldWidth = rect.width - computedLabelWidth - nextEnumValueButtonWidth;
			GUI.Label(new Rect(rect.xMin + computedLabelWidth, rect.yMin, inputFieldWidth, rect.height), argument.argumentString, CheatGui.textFieldStyle);
			if (GUI.Button(new Rect(rect.xMin + computedLabelWidth + inputFieldWidth, rect.yMin, nextEnumValueButtonWidth, rect.height), ">", CheatGui.buttonStyle)) {
				currentOption = (currentOption + 1) % options.Length;
			}
			argument.argumentString = options[currentOption];
		}

		/// <summary>
		/// Stores the flag as lowercase "true" or "false", and any other stored text reads as
		/// false.
		/// </summary>
		void DrawBoolArgument(InvokableMethodArgument argument, Rect rect, int computedLabelWidth) {
			float nextEnumValueButtonWidth = cheatGui.nextEnumValueButtonWidth;
			float inputFieldWidth = rect.width - computedLabelWidth - nextEnumValueButtonWidth;
			bool value = GUI.Toggle(new Rect(rect.xMin + computedLabelWidth, rect.yMin, inputFieldWidth, rect.height), argument.argumentString == "true", "");
			argument.argumentString = value ? "true" : "false";
		}

		/// <summary>
		/// Maps common built-in types to their C# keywords. Any other type uses Type.Name, which
		/// has no namespace and shows generics in backtick form such as "List`1".
		/// </summary>
		private string GetBeautifiedTypeName(Type type) {
			if (type == typeof(string)) {
				return "string";
			}
			else if (type == typeof(int)) {
				return "int";
			}
			else if (type == typeof(uint)) {
				return "uint";
			}
			else if (type == typeof(object)) {
				return "object";
			}
			else if (type == typeof(void)) {
				return "void";
			}
			else if (type == typeof(bool)) {
				return "bool";
			}
			else if (type == typeof(float)) {
				return "float";
			}
			else if (type == typeof(double)) {
				return "double";
			}
			return type.Name;
		}

		/// <summary>
		/// The content width leaves room for the vertical scroll bar and a further 20 units. The
		/// height is the full measured height of the matching components.
		/// </summary>
		private Vector2 GetContentSize(float panelWidth) {
			float height = GetComponentsHeight(components);
			return new Vector2(panelWidth - CheatGui.scrollBarSize - 20, height);
		}

		void ICheatGuiTabPanel.ScrollToBottom() {
			// Sets y to the full content height, which is at or beyond the last scroll offset the
			// content allows.
			scrollPosition.y = GetComponentsHeight(components);
		}

		void ICheatGuiTabPanel.ScrollToTop() {
			scrollPosition = Vector2.zero;
		}
	}
}
