/*
 * Holds child elements and marks one of them with the "selected" class, keeping a list of the
 * names of selectable children. Selectable children are registered through
 * AddSelectableElementToArray, and selection finds a child by that name with Q, so each name
 * should be unique. _selectedIndex is -1 while nothing is selected, and ClearArray resets it along
 * with the children and the names.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace VisualElements
{
    public class ToolbarElement : VisualElement
    {
        private List<string> _itemNames;
        public int GetElementCount() => _itemNames.Count;
        
        public int _selectedIndex = -1;

        public ToolbarElement()
        {
            _itemNames = new List<string>();
        }

        public void SelectByElementName(string newSelectedName)
        {
            // Unknown names return early, leaving the current selection untouched.
            if (!_itemNames.Contains(newSelectedName)) return;
            
            if (_selectedIndex > -1) 
                this.Q(_itemNames[_selectedIndex]).RemoveFromClassList("selected");
            
            this.Q(newSelectedName).AddToClassList("selected");

            // With duplicate names, FindIndex picks the first match.
            _selectedIndex = _itemNames.FindIndex((s) => s == newSelectedName);
        }

        public void SelectByIndex(int index)
        {
            if (index < 0 || index >= _itemNames.Count) return;
            
            SelectByElementName(_itemNames[index]);
        }

        public void AddSelectableElementToArray(VisualElement element)
        {
            this.Add(element);
            _itemNames.Add(element.name);
        }
        
        public void AddUnselectableElementToContainer(VisualElement element)
        {
            this.Add(element);
        }

        public void ClearArray()
        {
            this.Clear();
            _itemNames.Clear();
            _selectedIndex = -1;
        }

        private VisualElement GetSelectedElement()
        {
            return this.Q(_itemNames[_selectedIndex]);
        }
        
        public new class UxmlFactory : UxmlFactory<ToolbarElement>
        {
        }
    }
}
