/*
 * What a context-aware converter is told about the binding it converts for: the target object.
 */
namespace IxleLia.Framework.UI
{
    public class ConversionContext
    {
        public ConversionContext(object targetObject)
        {
            TargetObject = targetObject;
        }

        public object TargetObject { get; }
    }
}
