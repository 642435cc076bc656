/*
 * Base class of the drop target advisors that DragDropManager drives. It is a Freezable so that
 * an advisor declared in XAML can bind its properties to the view model. Subclasses decide which
 * data they accept and what a drop does; by default a drop copies, shows no feedback, and the
 * feedback (when a subclass gives one) follows the mouse.
 */
using System;
using System.Windows;

namespace IxleLia.Framework.UI.DragDrop
{
    public abstract class DropTargetAdvisorBase : Freezable, IDropTargetAdvisor
    {
        protected DropTargetAdvisorBase()
        {
            ApplyMouseOffset = true;
        }

        public UIElement TargetUI { get; set; }

        public bool ApplyMouseOffset { get; protected set; }

        public abstract bool IsValidDataObject(IDataObject obj);

        public abstract void OnDropCompleted(IDataObject obj, Point dropPoint);

        public virtual DragDropEffects UpdateEffects(IDataObject obj, DragDropEffects effects, DragDropEffects allowedEffects)
        {
            return (allowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy
                ? DragDropEffects.Copy
                : DragDropEffects.None;
        }

        /// <summary>
        /// Null means no feedback is shown.
        /// </summary>
        public virtual UIElement GetVisualFeedback(IDataObject obj)
        {
            return null;
        }

        public virtual UIElement GetTopContainer()
        {
            return Application.Current.MainWindow?.Content as UIElement;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
