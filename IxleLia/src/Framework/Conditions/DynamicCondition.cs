/*
 * Base class of IDynamicCondition: the value is evaluated lazily and cached until InvalidateValue
 * is called, which drops the cache and raises ValueChanged (also on the parent condition).
 */
using System;

namespace IxleLia.Framework.Conditions
{
    public abstract class DynamicCondition : IDynamicCondition
    {
        private bool _isValueCached;
        private bool _cachedValue;

        public event EventHandler ValueChanged;

        public virtual bool Value
        {
            get
            {
                if (!_isValueCached)
                {
                    _cachedValue = Evaluate();
                    _isValueCached = true;
                }
                return _cachedValue;
            }
        }

        public IDynamicCondition ParentCondition { get; set; }

        public void InvalidateValue()
        {
            _isValueCached = false;
            RaiseValueChanged();
            ParentCondition?.InvalidateValue();
        }

        protected abstract bool Evaluate();

        protected void RaiseValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
