/*
 * Keeps how many days the user's membership has left, as the licence server last reported it,
 * and tells when the membership is due soon (DueSoonDays or fewer days left): IsDueSoon, and
 * OnDueSoon with the days left each time a check finds it so.
 */
using System;

namespace IxleLia.Services
{
    public class SubscriptionService : IService
    {
        public const int DueSoonDays = 14;

        public event EventHandler<int> OnDueSoon;

        public int? DaysUntilExpired { get; private set; }

        public bool IsDueSoon => DaysUntilExpired.HasValue && DaysUntilExpired.Value <= DueSoonDays;

        public void SetDue(int? daysUntilExpired)
        {
            DaysUntilExpired = daysUntilExpired;
            if (IsDueSoon)
            {
                OnDueSoon?.Invoke(this, DaysUntilExpired.Value);
            }
        }
    }
}
