/*
 * Keeps a group of ToolStripMenuItems behaving like a radio group that is bound to one parameter
 * whose values are ParameterValueContainers. The factory pairs each menu item with the enum
 * container whose ID equals the item's Name and unchecks every item. The wrapper then listens to
 * CheckedChanged on the paired items. A click that checks an item is turned into a value change
 * for that item's container. Programmatic checking goes through SetSelected, which detaches the
 * handler around the change so it is not taken for a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Kernel;
using LumosLIB.Tools;
namespace Lumos.GUI.Controls.PropertyGrid.Tools
{
    public class ToolStripItemGroupWrapper<TWrappedObject, TParameter> : AbstractExclusiveGroupWrapper<TWrappedObject, TParameter, ParameterValueContainer>
        where TWrappedObject : ToolStripMenuItem where TParameter : ParameterBase
    {
        /// <summary>
        /// Set only at the end of the constructor. Until then SetSelected changes Checked without
        /// touching handlers, so it cannot subscribe an item that the constructor loop subscribes
        /// again.
        /// </summary>
        private readonly bool _eventsRegistered;

        public ToolStripItemGroupWrapper(IEnumerable<Pair<ParameterValueContainer, TWrappedObject>> objectToWrap, IParameterable<TParameter> parameterable, TParameter parameter) : base(objectToWrap, parameterable, parameter)
        {
            foreach (TWrappedObject wrappedObject in _wrappedObject.Select(c => c.Right))
            {
                wrappedObject.CheckOnClick = true;
                wrappedObject.CheckedChanged += this.WrappedObject_CheckedChanged;
            }

            this._eventsRegistered = true;
        }

        private void WrappedObject_CheckedChanged(object sender, EventArgs args)
        {
            TWrappedObject wrapped = sender as TWrappedObject;

            // Unchecking fires this too; an item unchecked by a click is checked again so the group
            // keeps its selection. Only the item that became checked drives the selection,
            // and the others are cleared through SetSelected.
            if (wrapped == null)
                return;

            // An item that was just unchecked is re-checked here. SetSelected detaches the handler
            // first, so re-checking does not raise this method again.
            if (!wrapped.Checked)
            {
                SetSelected(wrapped, true);
                return;
            }

            // Maps the item to the single pair holding it and passes that pair's container to
            // SetValue. The previously selected item is still checked at this point, so the
            // group's ValueEquals returns false here.
            base.Select(wrapped);
        }

        /// <summary>
        /// Siehe <see cref="AbstractWrapper{TWrappedObject,TParameter,TValue}"/>
        /// </summary>
        protected override bool IsSelected(TWrappedObject wrappedObject)
        {
            return wrappedObject.Checked;
        }

        protected override void SetSelected(TWrappedObject wrappedObject, bool selected)
        {
            // Without the detach, unchecking the old item from the Value setter would raise
            // CheckedChanged. The handler would then re-check that item in its unchecked branch
            // and leave two items checked.
            if (_eventsRegistered)
                wrappedObject.CheckedChanged -= this.WrappedObject_CheckedChanged;

            wrappedObject.Checked = selected;

            if (_eventsRegistered)
                wrappedObject.CheckedChanged += this.WrappedObject_CheckedChanged;
        }

        protected override void DisposeHook()
        {
            foreach (TWrappedObject wrappedObject in _wrappedObject.Select(c => c.Right))
                wrappedObject.CheckedChanged -= this.WrappedObject_CheckedChanged;
        }
    }

    public static class ToolStripItemGroupWrapperFactory
    {
        /// <summary>
        /// Erstellt Gruppe von ToolStripItemWrappern anhand der ID des <see cref="ParameterValueContainer"/> und dem Namen des <see cref="ToolStripMenuItem"/>.
        /// </summary>
        /// <typeparam name="TWrappedObject"></typeparam>
        /// <typeparam name="TParameter"></typeparam>
        /// <param name="objectsToWrap"></param>
        /// <param name="parameterable"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static ToolStripItemGroupWrapper<TWrappedObject, TParameter> Create<TWrappedObject, TParameter>(
            IEnumerable<TWrappedObject> objectsToWrap, IParameterable<TParameter> parameterable, TParameter parameter)
            where TWrappedObject : ToolStripMenuItem where TParameter : ParameterBase
        {
            List<Pair<ParameterValueContainer, TWrappedObject>> pairs = new List<Pair<ParameterValueContainer, TWrappedObject>>();
            // Cast is lazy, so EnumValues is re-enumerated for every item. An element that is not
            // a ParameterValueContainer throws only when it is reached.
            IEnumerable<ParameterValueContainer> containers = parameter.EnumValues.Cast<ParameterValueContainer>();

            foreach (TWrappedObject wrappedObject in objectsToWrap)
            {
                // Every item starts unchecked, including items that get no pair. The new group
                // therefore has no selection, and its Selected and Value getters, which use
                // Single, throw until one item is checked.
                wrappedObject.Checked = false;
                // For example, an item whose Name equals a container's ID is paired with that
                // container. When several containers have the same ID, the first one wins.
                ParameterValueContainer container = containers.FirstOrDefault(c => c.ID.Equals(wrappedObject.Name));

                // Items without a matching container are left out of the group. They get no
                // CheckOnClick and no handler.
                if (container == null)
                    continue;

                pairs.Add(new Pair<ParameterValueContainer, TWrappedObject>(container, wrappedObject));
            }

            return new ToolStripItemGroupWrapper<TWrappedObject, TParameter>(pairs, parameterable, parameter);
        }
    }
}
