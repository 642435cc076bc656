/*
 * Copies the exception's state into a SerializationInfo and registers it back onto the same
 * instance with ObjectManager under a cross-AppDomain context, so DoFixups runs the exception's
 * deserialization on that object; call it before the rethrow.
 */
using System;
using System.Runtime.Serialization;

namespace IxleLia.Framework.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Causes the ex.StackTrace to be preserved, otherwise the trace is reset when
        /// the exception is rethrown.
        /// </summary>
        public static void PrepareForRethrow(this Exception ex)
        {
            var context = new StreamingContext(StreamingContextStates.CrossAppDomain);
            var manager = new ObjectManager(null, context);
            var info = new SerializationInfo(ex.GetType(), new FormatterConverter());
            ex.GetObjectData(info, context);
            manager.RegisterObject(ex, 1, info);
            manager.DoFixups();
        }
    }
}
