/*
 * Finds the deepest focusable element beneath a starting element by repeatedly taking the first
 * enabled, focusable and visible descendant found in a depth-first walk of the visual tree. A
 * second pair of overloads also requires a match on a given tab index. Each public leaf method
 * calls its private first-child method in a loop, starting each search from the last match, until
 * a search finds nothing. The walk does not enter focus scopes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;

namespace QuadaRo.Presentation.CustomControls.Utilities
{
    public static class InitialFocus
    {
        /// <summary>
        /// Returns null when fe has no match; otherwise it returns the last match. For example,
        /// panel → grid (TabIndex 0) → textbox (TabIndex 0) with tabIndex 0 returns the textbox. A
        /// match whose own subtree holds no same-index element ends the descent.
        /// </summary>
        public static IInputElement GetLeafFocusableChild(IInputElement fe, int tabIndex)
        {
            var parent = GetFirstFocusableChild(fe, tabIndex);
            var child = parent;

            while (child != null)
            {
                parent = child;
                child = GetFirstFocusableChild(parent, tabIndex);
            }

            return parent;
        }

        private static IInputElement GetFirstFocusableChild(IInputElement fe, int tabIndex)
        {
            var dependencyObject = fe as DependencyObject;
            if (dependencyObject != null)
            {
                // A focus scope fails the predicate, so neither it nor anything inside it is
                // returned.
                var qry = from c in EnumerateVisualTree(dependencyObject, c => FocusManager.GetIsFocusScope(c) == false)
                          let iic = c as IInputElement
                          where iic != null && iic.Focusable && iic.IsEnabled && (!(iic is FrameworkElement) || ((FrameworkElement)iic).IsVisible)
                          where (int)c.GetValue(KeyboardNavigation.TabIndexProperty) == tabIndex
                          select iic;
                // The enumeration is lazy, so FirstOrDefault stops the tree walk at the first
                // match.
                return qry.FirstOrDefault();
            }
            return null;
        }

        public static IInputElement GetLeafFocusableChild(IInputElement fe)
        {
            var parent = GetFirstFocusableChild(fe);
            var child = parent;

            while (child != null)
            {
                parent = child;
                child = GetFirstFocusableChild(parent);
            }

            return parent;
        }

        private static IInputElement GetFirstFocusableChild(IInputElement fe)
        {
            var dependencyObject = fe as DependencyObject;
            if (dependencyObject != null)
            {
                var qry = from c in EnumerateVisualTree(dependencyObject, c => FocusManager.GetIsFocusScope(c) == false)
                          let iic = c as IInputElement
                          where iic != null && iic.Focusable && iic.IsEnabled && (!(iic is FrameworkElement) || ((FrameworkElement)iic).IsVisible)
                          select iic;
                return qry.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// The walk is depth-first pre-order: each child is yielded before its descendants. A child
        /// that is not a T or fails eval is skipped along with its whole subtree. A null eval
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> EnumerateVisualTree<T>(T start, Predicate<T> eval) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(start); i++)
            {
                var child = VisualTreeHelper.GetChild(start, i) as T;
                if (child != null && eval != null && eval(child))
                {
                    yield return child;
                    foreach (var childOfChild in EnumerateVisualTree(child, eval))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
