using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;

namespace Jalreza.XNA
{
	//A ElementState in a ElementComponenmt is a grouping of Sprites, ChildElements and TextObjects shown
	//in a specific frame range of an animation. With a basic timeline, you can only show one set of objects
	//at a specific frame range. In order to change the frame range shown (and therefore which
	//objects are shown), you have to create another symbol in Flash and an entire other copy
	//of the objects shown all only to appear on the new frame range. Instead, the ElementComponent
	//gets all ElementStates from the Element, and the current one is selected by name.
	public class ElementStateComponent : BaseGameComponent
	{
		protected SoundManager _sfxManager;
		protected ElementComponent _parentElementComponent;
		protected Core.ElementState _state;

		public List<BaseDrawableGameComponent> Children; //all children drawn in this ElementState
		public bool Finished, //current ElementState has gone through current animation or not
			IsClickState; //true when state is entered from a click state or false when not
		public Action FinishedAction;
		public string GoToState, //the name of the ElementState to go to after finishing
			ClickState; //when click state plays its animation, goes to this ElementState
		
		protected short _maxFrame;
		public short MaxFrame { get { return _maxFrame; } }

		public bool Loops;
		protected short _loopStart, 
			_loopEnd;
		protected short? _loopCount;
		protected short _currentIteration;

		public float Duration //duration of animation playback, in seconds
		{
			// Duration counts _maxFrame frames, e.g. 60 frames at a FrameDuration of 1/30 s gives
			// 2 seconds.
			get { return _maxFrame * _parentElementComponent.FrameDuration; }
		}

		private short _currentFrame;
		public short CurrentFrame
		{
			get { return _currentFrame; }
			set
			{
				// Every child is moved to the new frame at once, so this must not be set before
				// Setup has created Children.
				_currentFrame = value;
				foreach (var child in Children)
					child.SetFrame(_currentFrame);
			}
		}

		public Action<Core.Event> ExternalEventHandler;

		public ElementStateComponent(JalrezaGame game, Core.ElementState state, ElementComponent elementComponent)
			: base(game)
		{
			_parentElementComponent = elementComponent;
			_state = state;
		}

		public override void Setup()
		{
			base.Setup();

			_sfxManager = _game.Services.GetService<SoundManager>();

			// Children must exist before CreateChildren and RefreshChildrenGeometry run below.
			Children = new List<BaseDrawableGameComponent>();
			_currentFrame = 0;

			_maxFrame = _state.MaxFrame;
			GoToState = _state.GoToState;
			ClickState = _state.ClickState;
			Loops = _state.Loops;

			if(Loops)
			{
				_currentIteration = 0;
				if(_state.LoopStart != null)
					_loopStart = (short)_state.LoopStart;
				else
					_loopStart = 0;
				if(_state.LoopEnd != null)
					_loopEnd = (short)_state.LoopEnd;
				else
					_loopEnd = _maxFrame;
				// A null or zero LoopCount means the loop never ends (see IncrementFrame).
				_loopCount = _state.LoopCount;
			}

			//create sprite + textObject + ChildElement components
			CreateChildren(_state);

			//start all children as invalid, so their vertices receive their proper values
			RefreshChildrenGeometry();
		}

		//reset ElementState back to the beginning
		public virtual void Reset()
		{
			Finished = false;
			_currentFrame = 0;
			// The loop iteration count restarts as well, so a reset state loops its full count
			// again.
			_currentIteration = 0;
			
			foreach (var child in Children)
			{
				child.SetFrame(_currentFrame);
				
				//call refresh function on every child
				if(child is SpriteComponent)
					_parentElementComponent.RefreshSprite((SpriteComponent)child);
				else if(child is TextObjectComponent)
					_parentElementComponent.RefreshText((TextObjectComponent)child);
				else if(child is ElementComponent)
					_parentElementComponent.RefreshChildElement((ElementComponent)child);
			}
		}

		//create instances of Sprites and TextObjects in this state
		public virtual void CreateChildren(Core.ElementState state)
		{
			foreach (Core.BaseObject child in state.Children)
			{
				if(child is Core.Sprite)
					_parentElementComponent.CreateSprite((Core.Sprite)child);
				else if(child is Core.ChildElement)
					_parentElementComponent.CreateChildElement((Core.ChildElement)child);
				else if(child is Core.TextObject)
					_parentElementComponent.CreateTextObject((Core.TextObject)child);
			}
		}

		//call Update for enabled children
		public override void Update()
		{
			foreach (var child in Children)
				if(child.Enabled)
					child.Update();
		}

		//call Draw for enabled children
		public override void Draw()
		{
			foreach (var child in Children)
				if(child.Enabled)
					child.Draw();
		}

		//moves to next frame
		//check for events, checks for duration & loop settings
		public void IncrementFrame()
		{
			if(!Finished)
			{
				// Children show the current frame before it is advanced, so an event on frame N
				// fires while frame N is shown.
				foreach (var child in Children)
					child.SetFrame(_currentFrame);

				Core.Event changedEvent;
				//changed Event?
				if(_state.Events.TryGetValue(_currentFrame, out changedEvent))
				{
					//call some external Action when there's an external handler
					if(ExternalEventHandler != null)
						ExternalEventHandler(changedEvent);
					//handle internal actions when there's no external handler
					else
						HandleStateEvent(changedEvent);
				}

				//moving on
				_currentFrame++;

				//looping?
				if(Loops && _currentFrame > _loopEnd) //went over the last frame
				{
					//infinite loop? OR current iteration < loop count?
					if(_loopCount == null || _loopCount == 0 || _currentIteration < _loopCount)
					{
						//loop back to first frame
						_currentFrame = _loopStart;

						//advance iteration (if loop more than once)
						if(_loopCount != null)
							_currentIteration++;

						// Returning skips the end check, so a loop ending at _maxFrame never
						// finishes while iterations remain.
						return;
					}
				}

				//animation ends
				if(_currentFrame > _maxFrame)
				{
					// Once Finished is set, further IncrementFrame calls do nothing until Reset.
					_currentFrame = _maxFrame; //keep state from flashing
					Finished = true;

					//call external action if there is one
					if(FinishedAction != null)
						FinishedAction();

					//since we just finished a click animation
					if(IsClickState)
						_parentElementComponent.OnClickFinished();

					//go to new state?
					if(!String.IsNullOrEmpty(GoToState))
						_parentElementComponent.SetState(GoToState);
				}
			}
		}

		//default event handler for internal ELementState actions
		public virtual void HandleStateEvent(Core.Event e)
		{
			// Only "sound" events are handled here; any other event name is ignored.
			if(e.Name == "sound")
				_sfxManager.PlaySound(e.Parameter);
		}

		//refresh alpha for all Sprites and TextObjects in this ElementState
		//alpha got dirty, need refreshing
		public void RefreshChildrenAlpha()
		{
			foreach (var child in Children)
				child.RenderAlphaInvalid = true;
		}

		//refresh colors for all Sprites and TextObjects in this ElementState
		//colors got dirty, need refreshing
		public void RefreshChildrenColor()
		{
			foreach (var child in Children)
				child.RenderColorInvalid = true;
		}

		//refresh vertices for all Sprites and TextObjects in this ElementState
		//geometry got dirty, need refreshing
		public void RefreshChildrenGeometry()
		{
			foreach (var child in Children)
				child.RenderGeometryInvalid = true;
		}
	}
}
