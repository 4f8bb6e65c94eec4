/*
 * Shared base for components: keeps the game and its Random service, turns Enabled on in Setup
 * unless DoNotEnableOnSetup is set, and tells its owning group when its draw order changes.
 */
using System;
using Jalreza.Core;

namespace Jalreza.XNA
{
    public class BaseGameComponent
    {
        protected JalrezaGame _game;
        protected Random _random;
        public bool Enabled;
        public bool DoNotEnableOnSetup;
        public ComponentGroup ComponentGroup;

        private int _drawOrder;
        public int DrawOrder
        {
            get { return _drawOrder; }
            set 
            {
                // Only an actual change flags the group to re-sort, and a component without a
                // group flags nothing.
                if (_drawOrder != value)
                {
                    _drawOrder = value;
                    if (ComponentGroup != null)
                        ComponentGroup.DrawOrderInvalid = true;
                }
            }
        }

        #region Constructor
        public BaseGameComponent(JalrezaGame game)
        {
            this._game = game;
            _random = _game.Services.GetService<Random>();
        }
        #endregion

        public virtual void Setup()
        {
            if (DoNotEnableOnSetup == false)
                Enabled = true;
        }

        public virtual void Update() { }
        public virtual void Draw() { }
    }
}
