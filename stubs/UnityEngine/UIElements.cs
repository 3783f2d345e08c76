// Stand-in for Unity's UnityEngine.UIElements: a VisualElement tree (Add/Remove/Clear, Q by name and class),
// Label, style.display and class lists kept as plain data, UIDocument, UxmlFactory. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public enum DisplayStyle { Flex, None }

	public struct StyleEnum<T> where T : struct, IConvertible
	{
		public T value;
		public StyleEnum(T v) { value = v; }
		public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
		public override string ToString() => value.ToString();
	}

	public class IStyle
	{
		public StyleEnum<DisplayStyle> display;
	}

	public class VisualElement
	{
		public string name;
		public VisualElement parent { get; private set; }
		public IStyle style { get; } = new IStyle();
		readonly List<VisualElement> _children = new List<VisualElement>();
		readonly HashSet<string> _classes = new HashSet<string>();

		public int childCount => _children.Count;
		public VisualElement this[int index] => _children[index];
		public IEnumerable<VisualElement> Children() => _children.ToArray();

		public void Add(VisualElement child)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			child.parent?._children.Remove(child);
			_children.Add(child);
			child.parent = this;
		}

		public void Remove(VisualElement child)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			if (child.parent != this) throw new ArgumentException("This VisualElement is not my child");
			_children.Remove(child);
			child.parent = null;
		}

		public void Clear()
		{
			foreach (var c in _children) c.parent = null;
			_children.Clear();
		}

		public void AddToClassList(string className) => _classes.Add(className);
		public void RemoveFromClassList(string className) => _classes.Remove(className);
		public bool ClassListContains(string className) => _classes.Contains(className);
		public void EnableInClassList(string className, bool enable)
		{
			if (enable) AddToClassList(className); else RemoveFromClassList(className);
		}

		// Depth-first, this element first: the first element of type T with that name (null: any) and class (null: any).
		public T Q<T>(string name = null, string className = null) where T : VisualElement
		{
			if (this is T t && (name == null || this.name == name) && (className == null || ClassListContains(className)))
				return t;
			foreach (var c in _children)
			{
				var found = c.Q<T>(name, className);
				if (found != null) return found;
			}
			return null;
		}

		public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);
	}

	public class TextElement : VisualElement
	{
		public string text = "";
	}

	public class Label : TextElement
	{
		public Label() { }
		public Label(string text) { this.text = text; }
	}

	public class UxmlFactory<TCreatedType> where TCreatedType : VisualElement, new()
	{
	}

	public class UIDocument : MonoBehaviour
	{
		public VisualElement rootVisualElement { get; private set; } = new VisualElement();
	}
}
