/*
 * Environment name constants; being const, their values are compiled into every caller.
 */
namespace IxleLia.Services
{
    public static class Environments
    {
        public const string Production = "Production";
        public const string Test = "Test";
        public const string Beta = "Beta";
        public const string Development = "Development";
        public const string Local = "Local";
    }
}
