/*
 * Builds a tree of what the cheat GUI can show or call on one object, found by reflecting over the
 * object's type for attributed methods, fields and properties (inherited ones included). Invokable
 * and custom-content methods become entries, value-type displayable members become leaf entries,
 * and reference-type members are walked recursively as child components titled by the member name.
 * A node is returned only when it holds at least one entry, so empty branches are pruned. A null
 * member value instead gives a placeholder node titled "null".
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;


namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// Methods carrying this are wrapped as CustomContent when the type declaring them is scanned.
	/// </summary>
	[AttributeUsage( AttributeTargets.Method )]
	public class CheatGuiCustomContent : Attribute
	{
	}


	/// <summary>
	/// On a class, this makes TryConstruct take the title from GetExtendedComponentTitle rather
	/// than from the fallback it was given.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class CheatGuiExtendedComponentTitle : Attribute
	{
	}


	internal class CheatableComponent
	{
		internal static CheatableComponent TryConstruct(object cObject, GameObject gameObject, int depth = 0, string titleFallback = null)
		{
			// Stops endless recursion through cyclic or very deep object graphs: a child at depth
			// 21 logs and returns null, and the parent simply omits it.
			if ( depth > 20 )
			{
				CSDebug.LogError("CheatGUI component depth max reached!", gameObject);
				return null;
			}

			if (cObject == null)
			{
				// This placeholder has null lists, not empty ones, so code walking the tree must
				// check for null. It also skips the emptiness check below, so a null reference
				// member is always listed.
				return new CheatableComponent(null, null, null, null, null, null, null, "null", depth);
			}

			Type type = cObject.GetType();

			// Top-level calls pass no fallback, so without the attribute their title ends up null,
			// replacing the "" default.
			string title = type.GetCustomAttribute<CheatGuiExtendedComponentTitle>(true) != null
				? GetExtendedComponentTitle(cObject)
				: titleFallback;


			var invokableMethods = new List<InvokableMethod>();
			foreach (var methodPair in type.GetMethodsWithAttribute<CheatGuiInvokableAttribute>(true))
			{
				var invokableMethod = InvokableMethod.TryConstruct( methodPair.method, methodPair.inherited, gameObject );
				if (invokableMethod != null)
				{
					invokableMethods.Add( invokableMethod );
				}
			}


			var customContents = new List<CustomContent>();
			foreach (var methodPair in type.GetMethodsWithAttribute<CheatGuiCustomContent>(true))
			{
				var customContent = CustomContent.TryConstruct( methodPair.method, gameObject );
				if (customContent != null)
				{
					customContents.Add( customContent );
				}
			}


			var displayableFields = new List<DisplayableField>();
			var subComponents = new List<CheatableComponent>();
			foreach (var fieldPair in type.GetFieldsWithAttribute<CheatGuiDisplayable>(true))
			{
				FieldInfo field = fieldPair.field;
				// Anything not a value type, strings and arrays included, is reflected into as a
				// nested component. For example, a string with no attributed members yields null
				// and is dropped.
				if (field.FieldType.IsValueType)
				{
					var displayableField = DisplayableField.TryConstruct( field, fieldPair.inherited, gameObject );
					if (displayableField != null)
					{
						displayableFields.Add( displayableField );
					}
				}
				else
				{
					// The member value is read once here, so the subtree tracks the instance held
					// at build time, not later reassignments.
					CheatableComponent component = TryConstruct( field.GetValue( cObject ), gameObject, depth + 1, field.Name );
					if (component != null)
					{
						subComponents.Add( component );
					}
				}
			}


			var displayableProperties = new List<DisplayableProperty>();
			foreach (var propertyPair in type.GetPropertiesWithAttribute<CheatGuiDisplayable>(true))
			{
				PropertyInfo property = propertyPair.property;
				if (property.PropertyType.IsValueType)
				{
					var displayableProperty = DisplayableProperty.TryConstruct( property, propertyPair.inherited, gameObject );
					if (displayableProperty != null)
					{
						displayableProperties.Add( displayableProperty );
					}
				}
				else
				{
					// Invoking the getter here means any side effects or exceptions it has occur
					// while the tree is built.
					CheatableComponent component = TryConstruct( property.GetValue( cObject ), gameObject, depth + 1, property.Name );
					if (component != null)
					{
						subComponents.Add( component );
					}
				}
			}


			// Pruning rule: a component with nothing to show or call returns null.
			if (invokableMethods.Count > 0
				|| displayableFields.Count > 0
				|| displayableProperties.Count > 0
				|| customContents.Count > 0
				|| subComponents.Count > 0)
			{
				return new CheatableComponent( cObject, displayableFields, displayableProperties, invokableMethods, customContents, subComponents, type, title, depth );
			}

			return null;
		}

		/// <summary>
		/// Assigned outside this class; IsInSingleElementGroup treats an unset group like a group
		/// of one.
		/// </summary>
		public IGrouping<Type, CheatableComponent> group;
		public bool IsInSingleElementGroup => group == null || group.Count() == 1;

		public readonly List<DisplayableField>		fields;
		public readonly List<DisplayableProperty>	properties;
		public readonly List<InvokableMethod>		methods;
		public readonly List<CustomContent>			customContents;
		public readonly List<CheatableComponent>	subComponents;
		public readonly Type						type;
		public readonly object						cObject;
		public readonly int							depth;

		public string title = "";

		private CheatableComponent(object cObject, List<DisplayableField> fields, List<DisplayableProperty> properties, List<InvokableMethod> methods, List<CustomContent> customContents, List<CheatableComponent> subComponents, Type type, string title, int depth)
		{
			this.cObject = cObject;
			this.title = title;
			this.fields = fields;
			this.properties = properties;
			this.methods = methods;
			this.customContents = customContents;
			this.subComponents = subComponents;
			this.type = type;
			this.depth = depth;
		}

		private static string GetExtendedComponentTitle( object cObject )
		{
			// Without an ExtendedComponentTitle property, the fallbacks are the host GameObject's
			// name for components, the object name for other Unity objects, and otherwise the type
			// name. Component is tested first because it is itself a UnityEngine.Object.
			var titleProperty = cObject.GetType().GetProperty("ExtendedComponentTitle", true).property;

			if (titleProperty == null)
			{
				if (cObject is Component component)
				{
					return component.gameObject.name;
				}

				if (cObject is UnityEngine.Object cUnityObject)
				{
					return cUnityObject.name;
				}

				return cObject.GetType().Name;
			}

			return titleProperty.GetValue( cObject ).ToString();
		}
	}
}
