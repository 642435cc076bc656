using System;
using System.Collections.Generic;

namespace IxleLia.Analysis5.Contracts
{
    public class UsageDto
    {
        /// <summary>
        /// Which IxleLia product usage?
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// The Platform (Mac, Windows, Web)
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// The product version, such as LANRAVAN 8.8.8, App 1.2.39 or VST 2.1.0
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The VIP code issued to the customer.
        /// </summary>
        public string VipCode { get; set; }

        /// <summary>
        /// The individual usage metrics of the application.
        /// </summary>
        public IList<UsageMetricDto> Metrics { get; set; }

        /// <summary>
        /// The time spent waiting in the queue.  Always in milliseconds.
        /// </summary>
        public int QueueTime { get; set; }
    }
}
