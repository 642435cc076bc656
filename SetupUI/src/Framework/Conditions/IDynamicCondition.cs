using System;

namespace SetupUI.Framework.Conditions
{
    /// <summary>
    /// A condition whose value can change; Changed tells when it may have.
    /// </summary>
    public interface IDynamicCondition
    {
        bool Evaluate();

        event EventHandler Changed;
    }
}
