namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// Represents the usage of a product.
    /// </summary>
    public class UsageMetricDto
    {
        /// <summary>
        /// The name of the usage point
        /// </summary>
        public string Metric { get; set; }
        /// <summary>
        /// The value of the metric - a count, average time, etc.
        /// </summary>
        public int Value { get; set; }
    }
}
