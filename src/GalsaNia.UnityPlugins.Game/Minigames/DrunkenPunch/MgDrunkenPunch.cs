/*
 * Runs a five-round punching minigame: a target sprite dodges a cursor steered by mouse or
 * controller, and a click near the target's centre counts as a hit. Update drives a two-level
 * state machine. The outer State advances one round per hit or timeout. The inner SubState times
 * the round, plays fade-outs and waits for an external sequence player to start and stop after
 * each hit. OnClick, UpdateCursor and GetAvoidDirection share the cursor and target ZoneChase
 * motions and the sprite positions. StartMinigame must run before any other member, because it
 * loads the settings and creates the sprites they use.
 */
using UnityEngine;
using System;

using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;

namespace GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch
{
	[Minigame("minigames_drunkenpunch")]
	public class MgDrunkenPunch : AbstractMinigame
	{
		// minigame content
		private DrunkenPunchSettings _settings = null;
		/// <summary>
		/// Set by Pause and cleared by Resume; while true, Update returns at once, so the round
		/// timer and both motions freeze.
		/// </summary>
		private bool _pause = false;
		
		/// <summary>
		/// S0 through S4 are the five rounds in order; NextState steps through them by integer
		/// increment, so their order matters and Done must stay last.
		/// </summary>
		private enum State {S0, S1, S2, S3, S4, Done}
		private State _state = State.S0;
		
		private enum SubState {AwaitingHit, FadeOut, FadeOutSequence, AwaitingSequenceStart, AwaitingSequenceStop}
		private SubState _subState = SubState.AwaitingHit;
		/// <summary>
		/// Seconds since the current SubState was entered, accumulated in Update. It is reset on
		/// most transitions, but not when FadeOutSequence hands over to AwaitingSequenceStart.
		/// </summary>
		private float _subStateTimer = 0.0f;
		
		/// <summary>
		/// Counts successful hits; StopMinigame grants the achievement only at exactly 5, meaning
		/// every round was hit.
		/// </summary>
		private int _hits = 0;
		
		private GuiSprite _targetSprite = null;
		private GuiSprite _targetTypo    = null;
		private GuiSprite _targetFX     = null;
		
		private GuiSprite _cursorSprite = null;
		
		/// <summary>
		/// The cursor and target positions live in these chasers; the sprites only mirror their
		/// Value each frame.
		/// </summary>
		private ZoneChase _cursorMotion = new ZoneChase();
		private ZoneChase _targetMotion = new ZoneChase();

#region constants

		private float TARGET_DODGE_RANGE = 350;
		private float TARGET_MAX_SPEED = 850;
		/// <summary>
		/// Seconds a round lasts before the target fades out as a miss.
		/// </summary>
		private float TARGET_TIME_OUT = 6;
		private float TARGET_AGILITY = 2500;
		private float ARENA_HR = 150;
		private float ARENA_VR = 100;
		
		private float SPAWN_OFFSET = 300;
		private float CONTROLLER_SPEED = 600;
		
		/// <summary>
		/// Event sent on entering each state; S0 has none because it is the starting state and is
		/// never entered through NextState.
		/// </summary>
		private System.Collections.Generic.Dictionary<State, string> _enterStateEvents = new System.Collections.Generic.Dictionary<State, string>() {
			{State.S1, "seq01"},    {State.S2, "seq02"},    {State.S3, "seq03"},    {State.S4, "seq04"},    {State.Done, "done"}
		};
		/// <summary>
		/// Name looked up in the settings' Targets list to choose the round's artwork; Done has no
		/// entry.
		/// </summary>
		private System.Collections.Generic.Dictionary<State, string> _targetGfx = new System.Collections.Generic.Dictionary<State, string>() {
			{State.S0, "bam"}, {State.S1, "whack"},    {State.S2, "zonk"},    {State.S3, "kapow"},    {State.S4, "whack"}
		};
#endregion
		
#region System
		
		public MgDrunkenPunch(MinigameManager manager)
            : base(manager)
		{
		}
		
		public override void StartMinigame()
		{
			_settings = Application.ResourceManager.GetResource<DrunkenPunchSettings>("GUI/Minigames/DrunkenPunch/Settings");
			
			Debug.Log("DrunkenPunch started!");
			
			// Both actions use the same handler and priority 50; StopMinigame unregisters with the
			// same arguments.
			Application.InputManager.RegisterAction(InputAction.MainAction, OnClick, 50);
			Application.InputManager.RegisterAction(InputAction.SecondaryAction, OnClick, 50);
			
			// content initialisieren
			_targetSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/Target",Application.GuiSystem.SafeFrame);
			_targetSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
			_targetSprite.AddShowEffect(EffectFactory.AlphaFadeIn(1, false, true));
			_targetSprite.AddHideEffect(EffectFactory.AlphaFadeOut(1, false, true));
			_targetSprite.Visible = false;
			
			_targetTypo = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/TargetTypo",_targetSprite);
			_targetTypo.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, false, true));
			_targetTypo.AddHideEffect(EffectFactory.AlphaFadeOut(0.75f, false, true));
			_targetTypo.Visible = false;
			
			
			_targetFX = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/TargetFX", Application.GuiSystem.SafeFrame);
			_targetFX.AddShowEffect(EffectFactory.AlphaFadeIn(0.25f, false, true));
			_targetFX.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, false, true));
			_targetFX.Visible = false;
			
			_cursorSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/Cursor", Application.GuiSystem.Screen);
			// Placed one layer below Menu so the cursor draws above the ingame target.
			_cursorSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu - 1);
			_cursorSprite.Visible = false;
			
			_cursorMotion.DeadZone = 10;
			_cursorMotion.CapZone = 200;
			_cursorMotion.CapSpeed = 500;
			_cursorMotion.Agility = 1000;
			
			_targetMotion.DeadZone = 10;
			_targetMotion.CapZone = 100;
			_targetMotion.CapSpeed = TARGET_MAX_SPEED;
			_targetMotion.Agility = TARGET_AGILITY;
			
			// Resets all round state, so a restarted minigame begins again at round S0 with zero
			// hits.
			_state = State.S0;
			_subState = SubState.AwaitingHit;
			_subStateTimer = 0;
			_hits = 0;
			
			SpawnCursor();
			SpawnTarget();
			
			// The system cursor and picking stay off while the minigame runs; Pause re-enables the
			// cursor and Resume disables it again.
			Application.Cursor.Disable();
			Application.Picking.Disable();
			Application.GameControl.BlockInteraction(BlockOperations.Minigame);
		}
		
		bool OnClick(InputAction type, InputManager.InputState state, bool handled)
		{
			// Clicks count only in AwaitingHit and only after the round's first second. Within
			// that window the click is consumed even on a miss; outside it, false lets other
			// handlers see it.
			if(_subState == SubState.AwaitingHit && _subStateTimer > 1)
			{
				Vector3 diff = TargetScreenPos - _cursorMotion.Value;
				// The hit radius is a fifth of width plus height; with a 200 by 200 target that is
				// 80 pixels from the target centre. UpdateCursor uses the same test for its
				// highlight.
				float hatch = 0.2f * (_settings.TargetWidth + _settings.TargetHeight);
				if(diff.magnitude < hatch)
					TargetHit();
				
				return true;
			}
			
			return false;
		}
		
		public override void StopMinigame()
		{
			Debug.Log("DrunkenPunch stopped!");
			
			Application.InputManager.UnRegisterAction(InputAction.MainAction, OnClick, 50);
			Application.InputManager.UnRegisterAction(InputAction.SecondaryAction, OnClick, 50);
			
			_targetSprite.Destroy(Application.ResourceManager);
			_cursorSprite.Destroy(Application.ResourceManager);
			
			Application.Cursor.Enable();
			Application.Picking.Enable();
			Application.GameControl.UnblockInteraction(BlockOperations.Minigame);
			// Five hits means none of the five rounds timed out.
			if(_hits == 5)
				Application.Achievements.GrantSystemAchievement("mg_punch");
		}
		
		public override void Pause()
		{
			base.Pause();
			_pause = true;
			// The FX sprite is hidden only if showing; Resume does not bring it back.
			if(_targetFX.Visible)
				_targetFX.Hide(false);
			_targetSprite.Hide(false);
			_targetTypo.Hide(false);
			_cursorSprite.Hide(false);
			
			Application.Cursor.Enable();
		}

		public override void Resume()
		{
			Application.Cursor.Disable();
			
			_targetSprite.Show(false);
			_targetTypo.Show(false);
			_cursorSprite.Show(false);
			_pause = false;
			// _pause is cleared before base.Resume, so the next Update runs normally.
			base.Resume();
		}
		
		/// <summary>
		/// update; called everytime
		/// </summary>
		public override void Update()
		{
			if(_pause) return;
			
			_subStateTimer += Time.deltaTime;
			
			if(_subState == SubState.AwaitingHit)
			{
				UpdateCursor();
				UpdateTarget();
				
				// Miss path: after 6 seconds the target fades out, and FadeOut waits 1 second
				// before the next round.
				if(_subStateTimer >= TARGET_TIME_OUT)
				{
					_targetSprite.Hide(false);
					_targetTypo.Hide(false);
					
					_subState = SubState.FadeOut;
					_subStateTimer = 0;
				}
			}
			else if(_subState == SubState.FadeOut)
			{
				UpdateCursor();
				if(_subStateTimer >= 1.0f)
				{
					// False means a missed round sends no event unless it was the last round,
					// which still sends "done".
					NextState(false);
					
					// After the final miss no new target spawns, and Update keeps idling in
					// FadeOut.
					if(_state != State.Done)
					{
						_subState = SubState.AwaitingHit;
						_subStateTimer = 0;
											
						SpawnTarget();
					}
				}
			}
			else if(_subState == SubState.FadeOutSequence)
			{
				UpdateFX();
				// Hit path: the growing FX plays for 0.75 seconds. The state then advances with
				// its event, and the game waits for the triggered sequence to start and then
				// finish before spawning the next round.
				if(_subStateTimer >= 0.75f)
				{
					NextState(true);
					_subState = SubState.AwaitingSequenceStart;
				}
			}
			else if(_subState == SubState.AwaitingSequenceStart)
			{
				if(Application.GameContext.SequencePlayer.IsActive)
					_subState = SubState.AwaitingSequenceStop;
			}
			else if(_subState == SubState.AwaitingSequenceStop)
			{
				if(!Application.GameContext.SequencePlayer.IsActive)
				{
					_subState = SubState.AwaitingHit;
					_subStateTimer = 0;
					
					SpawnCursor();
					SpawnTarget();
				}
			}
		}
#endregion

#region Game Flow
		private void NextState(bool success)
		{
			// Advances one enum step, e.g. S4 + 1 becomes Done.
			_state = (State) ((int)_state + 1);
			
			if(_state == State.Done || success )
				SendEvent(_enterStateEvents[_state]);
		}
		
		private void SpawnCursor()
		{
			Vector3 center = new Vector3(0.5f * Application.GuiSystem.Screen.Width, 0.5f*Application.GuiSystem.Screen.Height, 0);
			
			_cursorMotion.Value = center;
			_cursorSprite.X = (int)center.x;
			_cursorSprite.Y = (int)center.y;
			
			_cursorSprite.Show(false);
		}
		
		private void SpawnTarget()
		{
			Rect safeRect = Application.GuiSystem.SafeFrame.ScreenRect;
			// Takes the direction from the cursor to (half the safe width, half the cursor height)
			// and scales it to SPAWN_OFFSET. For example, a direction of (0.6, 0.8) gives (180,
			// 240). If the two points nearly coincide, (1, 0) is used, giving (300, 0).
			Vector3 randomPos = new Vector3(0.5f*safeRect.width, 0.5f*_cursorSprite.Height) - _cursorMotion.Value;
			if(randomPos.magnitude > 0.1f)
				randomPos.Normalize();
			else
				randomPos = new Vector3(1,0);
			
			randomPos *= SPAWN_OFFSET;
			
			_targetMotion.Value = randomPos;
			_targetSprite.X = (int)randomPos.x;
			_targetSprite.Y = (int)randomPos.y;
			
		Debug.Log("Cursor: "+_cursorMotion.Value.x + " "+_cursorMotion.Value.y);
		Debug.Log("Target: "+_targetMotion.Value.x + " "+_targetMotion.Value.y);
			
			string name = _targetGfx[_state];
			
			var match = System.Linq.Enumerable.FirstOrDefault(
				System.Linq.Enumerable.Where( _settings.Targets, (t)=>{return t.Name == name;})
				);
			// If no target entry matches the round's name, the atlases from the previous round
			// stay in place.
			if(match != null)
			{
				_targetSprite.TextureAtlas = match.Base;
				_targetFX.TextureAtlas = match.FX;
				_targetTypo.TextureAtlas = match.Typo;
			}
			_targetSprite.Show(false);
			_targetTypo.Show(false);
		}
		
		private void UpdateTarget()
		{
			// Chases a point 200 units along the dodge direction; when GetAvoidDirection returns
			// zero, the chase target is the current position.
			_targetMotion.Chase(_targetMotion.Value + 200 * GetAvoidDirection(), Time.deltaTime);
			Vector3 current = _targetMotion.Value;
			_targetSprite.X = (int) current.x;
			_targetSprite.Y = (int) current.y;
			
			// Squashes the target with speed: each axis shrinks by half its speed share of
			// TARGET_MAX_SPEED. With TargetWidth 200 and horizontal speed 425, the factor is 0.75,
			// giving 150.
			int width = (int)(_settings.TargetWidth*(1-0.5f*Math.Abs(_targetMotion.SpeedVector.x) / TARGET_MAX_SPEED));
			int height = (int)(_settings.TargetHeight*(1-0.5f*Math.Abs(_targetMotion.SpeedVector.y) / TARGET_MAX_SPEED));

			_targetSprite.Width = height;
			_targetSprite.Height = width;
			
			// The lettering takes the midpoint between base and squashed size, e.g. 200 and 150
			// give 175.
			_targetTypo.Width = (int)Mathf.Lerp(_settings.TargetWidth, width, 0.5f);
			_targetTypo.Height = (int)Mathf.Lerp(_settings.TargetHeight, height, 0.5f);
		}
		
		private void UpdateFX()
		{
			if(_subState == SubState.FadeOutSequence ||
			   _subState == SubState.AwaitingSequenceStart || 
			   _subState == SubState.AwaitingSequenceStop)
			{
				_targetMotion.Chase(Vector3.zero, Time.deltaTime);
				Vector3 current = _targetMotion.Value;
				_targetSprite.X = (int) current.x;
				_targetSprite.Y = (int) current.y;
				// After a hit, the target drifts to the origin and grows by sqrt(timer) times 8.
				// At 0.25 seconds that is about five times its base size, less the speed squash.
				int width = (int)(_settings.TargetWidth*(1+Mathf.Sqrt(_subStateTimer)*8-0.5f*Math.Abs(_targetMotion.SpeedVector.x) / TARGET_MAX_SPEED));
				int height = (int)(_settings.TargetHeight*(1+Mathf.Sqrt(_subStateTimer)*8-0.5f*Math.Abs(_targetMotion.SpeedVector.y) / TARGET_MAX_SPEED));
				_targetSprite.Width = height;
				_targetSprite.Height = width;
				_targetTypo.Width = (int)Mathf.Lerp(_settings.TargetWidth, width, 0.5f);
				_targetTypo.Height = (int)Mathf.Lerp(_settings.TargetHeight, height, 0.5f);
				// The FX starts at half the target size and grows by 1000 pixels per second; after
				// 0.25 seconds it is hidden once IsBlocking reports false.
				_targetFX.Width = (int)(0.5f*_settings.TargetWidth+_subStateTimer*1000);
				_targetFX.Height = (int)(0.5f*_settings.TargetHeight+_subStateTimer*1000);
				
				if(_subStateTimer > 0.25f && !_targetFX.IsBlocking())
					_targetFX.Hide(false);
			}
		}
		
		private void SpawnFX()
		{
			_targetFX.X = _targetSprite.X;
			_targetFX.Y = _targetSprite.Y;
			_targetFX.Show(false);
		}

		private void UpdateCursor()
		{
			if( Application.InputManager.IsController() )
			{
				Vector2 input = Application.InputManager.MainVector;

				// The stick's vertical axis is inverted before scaling by CONTROLLER_SPEED and
				// feeding the cursor as a velocity; mouse input instead chases the absolute cursor
				// position when one is available.
				input.y = input.y * -1;
				_cursorMotion.DeltaChase( input * CONTROLLER_SPEED, Time.deltaTime);
			}
			else if( Application.Cursor.Position != null )
				_cursorMotion.Chase(Application.Cursor.Position.Value, Time.deltaTime);
			
			//update position
			Vector3 current = _cursorMotion.Value;
			
			//update image
			Vector3 diff = TargetScreenPos  - current;
			float hatch = 0.2f * (_settings.TargetWidth + _settings.TargetHeight);
			// Uses the hit radius from OnClick but without the one-second delay, so the highlight
			// can show before a click would count.
			if(diff.magnitude < hatch && _subState == SubState.AwaitingHit)
				_cursorSprite.TextureAtlas = _settings.CursorOnTarget;
			else
				_cursorSprite.TextureAtlas = _settings.Cursor;
			
			_cursorSprite.X = (int) current.x;
			_cursorSprite.Y = (int) current.y;
		}
		
		public Vector3 TargetScreenPos
		{
			get
			{
				// Centre of the target's on-screen rectangle; OnClick and UpdateCursor measure
				// against this, not the chaser's Value.
				return 0.5f*(_targetSprite.ScreenTopLeft+_targetSprite.ScreenBottomRight);
			}
		}
		
		private Vector3 GetAvoidDirection()
		{
			//get target info
			Vector3 cursorPos = _cursorMotion.Value;
			Vector3 targetPos = 0.5f*(_targetSprite.ScreenTopLeft+_targetSprite.ScreenBottomRight);
			Vector3 diff = targetPos - cursorPos;
			
			Vector3 outDir = Vector3.zero;
			
			// The target dodges only when the cursor is within 350 units; otherwise the zero
			// vector is returned.
			if(diff.magnitude < TARGET_DODGE_RANGE)
			{
				//get evasive direction (as a circle tangent)
				//project cursor onto relevant vector for angular offset
				Vector3 relevant = (diff + _cursorMotion.SpeedVector).normalized;
				// Projects the target onto the line through the cursor along the approach
				// direction (offset plus cursor velocity). The result points from that line to the
				// target, sideways away from the cursor's path. It is zero if the target lies
				// exactly on the line.
				Vector3 nearest = cursorPos + relevant * Vector3.Dot(relevant, diff);
				
				//this is the normalized direction, so to move away from cursor
				//target -> near = diff ; near -> center = center-near; near is only evasive when its between target and center
				outDir = (targetPos-nearest).normalized;
				
				//we need Y
				Vector3 coord = new Vector3(_targetSprite.X,_targetSprite.Y);
				
				//prefer mirroring existing velocity
				if( _targetMotion.SpeedVector.magnitude > 0)
				{
					//avoid going away from the target
					if( Vector3.Dot(_targetMotion.SpeedVector , outDir) < 0 )
					{
						// While moving, the dodge is flipped so it never opposes the current
						// velocity, keeping motion smooth.
						outDir *= -1;
					}
				}
				else
				{
					// When at rest, a dodge pointing further out of the inner arena (100
					// vertically, 150 horizontally) is reversed. The vertical check takes
					// precedence.
					if(Math.Abs(coord.y) > ARENA_VR) 
					{
						if(coord.y*outDir.y > 0)
							outDir *= -1;
					}
					else if(Math.Abs(coord.x) > ARENA_HR)
					{
						if(coord.x*outDir.x > 0)
							outDir *= -1;
					}
				}

				//hard clamp to screen
				Rect safeArea = Application.GuiSystem.SafeFrame.ScreenRect;

				// These checks treat sprite X and Y as offsets from a centred origin. With a safe
				// height of 1000 and TargetHeight 200, any Y beyond ±400 that still points outward
				// has its vertical part flipped.
				if(Mathf.Abs(coord.y) > (safeArea.height-_settings.TargetHeight) / 2 && coord.y*outDir.y > 0)
				   outDir = new Vector3(outDir.x, -outDir.y, outDir.z);
				
				if(Mathf.Abs(coord.x) > (safeArea.width-_settings.TargetWidth ) / 2 && coord.x*outDir.x > 0)
				   outDir = new Vector3(-outDir.x, outDir.y, outDir.z);
			}
			
			return outDir;
		}
		
		private void TargetHit()
		{
			// Has no effect once Done is reached; otherwise it begins the hit sequence and counts
			// the hit.
			if(_state != State.Done)
			{
				_subState = SubState.FadeOutSequence;
				_subStateTimer = 0.0f;
				
				SpawnFX();
				
				_targetSprite.Hide(false);
				_targetTypo.Hide(false);
				_cursorSprite.Hide(false);
				
				_hits ++;
			}
		}
#endregion

		
	}
}
