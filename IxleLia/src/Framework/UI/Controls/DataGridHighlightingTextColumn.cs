/*
 * A data grid text column whose display cells highlight matching search text. For each generated
 * display element, when SearchTextBinding is set, it attaches a highlighting behaviour with a
 * yellow background and binds the behaviour's search text through that binding. Edit-mode elements
 * stay as the base column creates them.
 */
namespace IxleLia.Framework.UI.Controls
{
    using IxleLia.Framework.UI.Behaviors;
    using Microsoft.Xaml.Behaviors;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public class DataGridHighlightingTextColumn : DataGridTextColumn
    {
        public BindingBase SearchTextBinding { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);
            if (this.SearchTextBinding != null)
            {
                var behaviour = new HighlightSearchTextBehaviour
                {
                    HighlightBackgroundBrush = Brushes.Yellow
                };
                Interaction.GetBehaviors(element).Add(behaviour);
                BindingOperations.SetBinding(behaviour, HighlightSearchTextBehaviour.SearchTextProperty, this.SearchTextBinding);
            }
            return element;
        }
    }
}
