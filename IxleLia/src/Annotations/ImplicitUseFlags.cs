/*
 * Flag sets for implicit-use marking. ImplicitUseKindFlags.Default is 7, which is Access | Assign
 * | InstantiatedWithFixedConstructorSignature. ImplicitUseTargetFlags.Default equals Itself (1),
 * and WithMembers is 3.
 */
using System;

namespace IxleLia.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = 7,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
