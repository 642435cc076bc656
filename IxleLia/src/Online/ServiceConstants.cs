namespace IxleLia.Online
{
    /// <summary>
    /// Fixed identifiers for the service path, platform and product.
    /// </summary>
    class ServiceConstants
    {
        public static readonly string FeedbackService = "Services/UserFeedback";
        public static readonly string Platform = "Windows";
        public static readonly string Product = "IxleLia";

    }
}
