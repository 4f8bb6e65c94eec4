/*
 * Groups child components and forwards Setup, Update and Draw to them, skipping disabled children
 * in Update and Draw. Add and Remove called while children are updating are queued and applied
 * after the loop. Each applied batch is followed by the PostAddChildren or PostRemoveChildren
 * hook, whether it was queued or immediate. With SortByDrawOrder set, Draw re-sorts children by
 * DrawOrder once it has been flagged invalid.
 */
using System.Collections.Generic;
using System.Linq;
using Jalreza.Core;

namespace Jalreza.XNA
{
    public class ComponentGroup : BaseGameComponent
    {
        public List<BaseGameComponent> Children;
        private List<BaseGameComponent> _childrenToRemove;
        private List<BaseGameComponent> _childrenToAdd;
        /// <summary>
        /// True only during the child loop in Update; changing Children inside that foreach would
        /// throw InvalidOperationException, hence the queues.
        /// </summary>
        private bool _updatingChildren;

        public bool SortByDrawOrder;
        public bool DrawOrderInvalid = true;

        #region Constructor
        public ComponentGroup(JalrezaGame game) 
            : base(game)
        {
            this.Children = new List<BaseGameComponent>();
            this._childrenToRemove = new List<BaseGameComponent>();
            this._childrenToAdd = new List<BaseGameComponent>();
        }
        #endregion

        public override void Setup()
        {
            // Children are set up before the group itself, whatever their Enabled state.
            foreach (BaseGameComponent child in Children)
            {
                child.Setup();
            }

            base.Setup();
        }

        public override void Update()
        {
            this._updatingChildren = true;
            foreach (BaseGameComponent child in Children)
            {
                if (child.Enabled)
                    child.Update();
            }
            _updatingChildren = false;

            // Queued adds are applied before queued removes, so a component added then removed
            // within one Update ends up absent.
            if (_childrenToAdd.Count > 0)
            {
                foreach (BaseGameComponent child in _childrenToAdd)
                {
                    Children.Add(child);
                }
                _childrenToAdd.Clear();
                PostAddChildren();
            }

            if (_childrenToRemove.Count > 0)
            {
                foreach (BaseGameComponent child in _childrenToRemove)
                {
                    Children.Remove(child);
                }
                _childrenToRemove.Clear();
                PostRemoveChildren();
            }
            base.Update();
        }

        public override void Draw()
        {
            if (SortByDrawOrder && DrawOrderInvalid)
            {
                // OrderBy is stable, so children with equal DrawOrder keep their insertion order;
                // the list is replaced rather than sorted in place.
                Children = this.Children.OrderBy(c => c.DrawOrder).ToList();
                DrawOrderInvalid = false;
            }

            foreach (BaseGameComponent child in this.Children)
            {
                if (child.Enabled)
                    child.Draw();
            }

            base.Draw();
        }

        public virtual void Add(BaseGameComponent component)
        {
            component.ComponentGroup = this;

            if (_updatingChildren)
            {
                _childrenToAdd.Add(component);
            }
            else
            {
                Children.Add(component);
                PostAddChildren();
            }
            DrawOrderInvalid = true;
        }

        public virtual void Remove(BaseGameComponent component)
        {
            // The group link is cleared at once, even when the removal itself is deferred.
            component.ComponentGroup = null;

            if (_updatingChildren)
            {
                _childrenToRemove.Add(component);
            }
            else
            {
                Children.Remove(component);
                PostRemoveChildren();
            }
            DrawOrderInvalid = true;
        }

        protected virtual void PostAddChildren()
        { }

        protected virtual void PostRemoveChildren()
        { }

        public virtual void Clear()
        {
            // Only Children is emptied: queued adds still land after a running Update, no hook
            // runs, and children keep their ComponentGroup.
            Children.Clear();
        }
    }
}
