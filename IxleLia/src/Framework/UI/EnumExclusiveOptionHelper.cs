/*
 * Lets options be read and set by enum member name, parsing the string into T and delegating to
 * the base indexer.
 */
using System;

namespace IxleLia.Framework.UI
{
    public class EnumExclusiveOptionHelper<T> : ExclusiveOptionHelper<T>
    {
        public bool this[string indexName]
        {
            get
            {
                return base[(T)Enum.Parse(typeof(T), indexName)];
            }
            set
            {
                base[(T)Enum.Parse(typeof(T), indexName)] = value;
            }
        }
    }
}
