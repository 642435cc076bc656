using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Music.Enums
{
    public class ComplexityTypes
    {
        public int Value { get; }

        public string Name { get; }

        private ComplexityTypes(int value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Value runs 0 to 6, and Name is the value plus one written as text. GetByValue throws for
        /// any other value.
        /// </summary>
        public static IEnumerable<ComplexityTypes> GetComplexities()
        {
            yield return RemoveTwo;
            yield return RemoveSecond;
            yield return RemoveThird;
            yield return Unchanged;
            yield return AddOne;
            yield return AddTwo;
            yield return AddThree;
        }

        public static ComplexityTypes GetByValue(int value)
        {
            return GetComplexities().First(x => x.Value == value);
        }
        
        public static ComplexityTypes RemoveTwo { get; } = new ComplexityTypes(0, "1");
        public static ComplexityTypes RemoveSecond { get; } = new ComplexityTypes(1, "2");
        public static ComplexityTypes RemoveThird { get; } = new ComplexityTypes(2, "3");
        public static ComplexityTypes Unchanged { get; } = new ComplexityTypes(3, "4");
        public static ComplexityTypes AddOne { get; } = new ComplexityTypes(4, "5");
        public static ComplexityTypes AddTwo { get; } = new ComplexityTypes(5, "6");
        public static ComplexityTypes AddThree { get; } = new ComplexityTypes(6, "7");
    }
}
