using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Music.Enums
{
    public class AlterationTypes
    {
        public int Id { get; }

        public string Name { get; }

        private AlterationTypes(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Declaration order; GetById throws if no item has the id.
        /// </summary>
        public static IEnumerable<AlterationTypes> GetAlterationTypes()
        {
            yield return DefaultTriad;
            yield return MinimizeLeap;
            yield return FirstInversion;
            yield return SecondInversion;
        }

        public static AlterationTypes GetById(int id)
        {
            return GetAlterationTypes().First(x => x.Id == id);
        }

        public static AlterationTypes DefaultTriad { get; } = new (0, "Default Triad");
        public static AlterationTypes MinimizeLeap { get;} = new (1, "Minimize Leap");
        public static AlterationTypes FirstInversion { get; } = new AlterationTypes(2, "First Inversion");
        public static AlterationTypes SecondInversion { get; } = new AlterationTypes(3, "Second Inversion");
    }
}
