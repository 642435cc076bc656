/*
 * Condition kinds an assertion can test: true, false, null, not null.
 */
namespace IxleLia.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }
}
