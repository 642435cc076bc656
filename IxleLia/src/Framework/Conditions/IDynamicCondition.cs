using System;

namespace IxleLia.Framework.Conditions
{
    /// <summary>
    /// A condition which can be expressed by means of a boolean value, which is internally lazily cached but recalculated when invalidated by triggers.
    /// </summary>
    /// <remarks>
    /// The base class is the <see cref="DynamicCondition"/>.
    /// You can find example implementations in the <see cref="DynamicCondition"/> subclasses.</remarks>
    public interface IDynamicCondition
    {
        /// <summary>
        /// Event that indicates that <see cref="Value"/> has changed.
        /// This event may be called on if <see cref="Value"/> has not changed.
        /// </summary>
        event EventHandler ValueChanged;

        /// <summary>
        /// Returns the actual evaluated value of the condition.
        /// </summary>
        /// <remarks>
		/// The value is cached, so in normal cases it does not call the underlying function over and over.
        /// Implementors should invalidate the cached value appropriately, usually setting up event subscriptions after evaluating for the first time.
        ///  Invalidating the value should cause a call to <see cref="RaiseValueChanged"/>.</remarks>
        bool Value { get; }



        /// <summary>
        /// Sets or gets the parent ConditionItem.
        /// </summary>
        /// <remarks>Try to avoid setting this manually. It is done automatically in the constructors of <see cref="ConditionWithSubconditions"/> when calling <see cref="ConditionWithSubconditions.SetSubconditions(IDynamicCondition[])"/>.</remarks>
        IDynamicCondition ParentCondition { get; set; }


        /// <summary>
        /// Put in body methods that will invalidate the <see cref="Value"/> correctly according to the custom internal state.
        /// </summary>
        /// <remarks>Each implementation has their own way on how to refresh the value.</remarks>
        void InvalidateValue();

    }
}
