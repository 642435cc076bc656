/*
 * Extension methods that wrap common edits into undoable commands and hand them to the queue's
 * Execute: running a do/undo action pair, setting a property, and adding, inserting or removing
 * list items. Each helper captures what its undo needs, such as the old property value or the list
 * index, at call time, before the command first runs. The list helpers undo by position. They
 * therefore rely on the list holding the same items at those positions when undo or redo runs.
 */
namespace IxleLia.Framework.UI.UndoRedo
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;
    using IxleLia.Framework.Extensions;

    /// <summary>
    /// Helper methods for the IUndoQueue interface.
    /// </summary>
    public static class IUndoQueueExtensions
    {
        /// <summary>
        /// Encapsulates a given action and its inverted action into one command.
        /// </summary>
        /// <param name="undoQueue">The undoable command queue.</param>
        /// <param name="doAction">The action to be executed.</param>
        /// <param name="undoAction">The inverse of the action - the action to be executed on undo.</param>
        public static void ExecuteAction(this IUndoQueue undoQueue, Action doAction, Action undoAction)
        {
            undoQueue.Execute(new ActionCommand(doAction, undoAction));
        }

        /// <summary>
        /// Executes a command that changes the value of the specified property.
        /// </summary>
        /// <typeparam name="TProperty">The type of values of the specified property.</typeparam>
        /// <param name="undoQueue">The undoable command queue.</param>
        /// <param name="property">
        /// The property to change. For example: <code>queue.ExecuteChangeProperty(() => Data.Count, 12);</code>.
        /// Only simple property access expressions are supported.
        /// Instance or class fields are not supported and do not support undo/redo.
        /// </param>
        /// <param name="newValue">The new value to assign.</param>
        /// <param name="mergeSimilarSubsequentCommands">
        /// A value indicating whether this command should try
        ///  to merge its command with subsequent or preceding commands of the same type.
        /// </param>
        public static void ExecuteChangeProperty<TProperty>(
            this IUndoQueue undoQueue,
            Expression<Func<TProperty>> property,
            TProperty newValue,
            bool mergeSimilarSubsequentCommands = false)
        {
            // For () => Data.Count the body is a MemberExpression whose Member is Count and whose
            // Expression is Data; a method call or constant body fails this check.
            var memberExpression = property.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException(
                    "property expression must consist of simple access to a property.",
                    "property");
            }

            // A field access also yields a MemberExpression, but its Member is a FieldInfo, so it
            // is rejected here together with read-only properties.
            var propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null || propertyInfo.CanWrite == false)
            {
                throw new ArgumentException("property expression must reference a writeable property", "property");
            }

            // The object expression left of the property is passed to EvaluateToConstant, and its
            // result becomes the instance whose property is read now and later written by the
            // command.
            var target = memberExpression.Expression.EvaluateToConstant();
            // The old value is read before the command runs, so undo restores the value as it was
            // at this call, for example Count 5 when setting 12.
            var oldValue = propertyInfo.GetValue(target, null);
            var undoCommand = new ChangePropertyCommand(propertyInfo, target, newValue, oldValue, mergeSimilarSubsequentCommands);
            undoQueue.Execute(undoCommand);
        }

        /// <summary>
        /// Executes a command that removes an item from a collection.
        /// </summary>
        /// <typeparam name="TItem">The type of items in the collection.</typeparam>
        /// <param name="undoQueue">The undoable command queue.</param>
        /// <param name="items">The collection to remove the item from.</param>
        /// <param name="item">The item to remove.</param>
        public static void ExecuteRemoveItem<TItem>(this IUndoQueue undoQueue, IList<TItem> items, TItem item)
        {
            // An item not in the list produces no command at all, so nothing is added to the undo
            // history.
            var itemIndex = items.IndexOf(item);
            if (itemIndex < 0)
            {
                return;
            }

            // The index is captured once: removing b from [a, b, c] uses index 1, and undo puts b
            // back at index 1.
            undoQueue.ExecuteAction(() => items.RemoveAt(itemIndex), () => items.Insert(itemIndex, item));
        }

        /// <summary>
        /// Executes a command that adds an item to the end of a collection.
        /// </summary>
        /// <typeparam name="TItem">The type of items in the collection.</typeparam>
        /// <param name="undoQueue">The undoable command queue.</param>
        /// <param name="items">The collection to add the item to.</param>
        /// <param name="item">The item to add.</param>
        public static void ExecuteAddItem<TItem>(this IUndoQueue undoQueue, IList<TItem> items, TItem item)
        {
            // Count before the add is the new item's index: with 3 items the item lands at index
            // 3, and undo removes index 3.
            var itemIndex = items.Count;
            undoQueue.ExecuteAction(() => items.Add(item), () => items.RemoveAt(itemIndex));
        }

        /// <summary>
        /// Executes a command that inserts an item at a given index into a collection.
        /// </summary>
        /// <typeparam name="TItem">The type of items in the collection.</typeparam>
        /// <param name="undoQueue">The undoable command queue.</param>
        /// <param name="items">The collection to insert the item into.</param>
        /// <param name="item">The item to insert.</param>
        /// <param name="index">The index where to insert the item.</param>
        public static void ExecuteInsertItem<TItem>(this IUndoQueue undoQueue, IList<TItem> items, TItem item, int index)
        {
            // Undo removes whatever sits at index, which is the inserted item only while the list
            // is unchanged since the insert.
            undoQueue.ExecuteAction(() => items.Insert(index, item), () => items.RemoveAt(index));
        }
    }
}
