/*
 * One numbered step of a stepped operation. Progress is the step's percentage; by default each
 * IncrementProgress adds done items and sets the percentage against the total that the step's
 * function returns at that moment.
 */
using System;

namespace IxleLia.Framework.ProgressReporting
{
    public class ProgressStep
    {
        private readonly Func<int> _totalAmount;
        private int _amountDone;
        protected int _progress;

        public ProgressStep(int number, string description, Func<int> totalAmount)
        {
            Number = number;
            Description = description;
            _totalAmount = totalAmount;
        }

        public int Number { get; }

        public string Description { get; }

        /// <summary>
        /// Setting it restarts the count of done items from that percentage.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                _amountDone = _totalAmount == null ? 0 : _totalAmount() * value / 100;
            }
        }

        public virtual void IncrementProgress(int increment)
        {
            _amountDone += increment;
            var total = _totalAmount == null ? 0 : _totalAmount();
            _progress = total > 0 ? Math.Min(100, _amountDone * 100 / total) : 100;
        }
    }
}
