/*
 * Moves a Godot 2D character body in one of several input modes: keyboard control, left/right-only
 * control, walking toward a node, or locked in place. Each frame, _Process reads input into
 * Direction, derives a four-way FacingDirection, picks an animation, and lets the camera-holding
 * character hand control to a nearby one. _PhysicsProcess then turns Direction into Velocity,
 * moves the body, and pushes it off other characters and holes. PathfindTo sets a target and a
 * mode, then polls until InputManager clears the target on arrival or the timeout runs out. The
 * enabled camera marks the controlled character, and SwapFrom moves both the camera and the input
 * mode from one character to another.
 */
using Godot;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Thecablepost.assets.common;
using Thecablepost.assets.characters;
using Thecablepost.assets.areas._1_oubliette._1._4.assets; // Weird path thing

public partial class CharacterController : CharacterBody2D
{
	[Export] public float MoveSpeed = 100.0f; // Warning: Must be synced with Movement script if changed via debugger 
	/// <summary>
	/// Movement reads this value, not MoveSpeed. It changes only through SetSpeed or
	/// SetSpeedDefault.
	/// </summary>
	private float _currentMoveSpeed = 100.0f;
	/// <summary>
	/// In the player modes this is normalized. In the pathfinding modes it is the full offset to
	/// the target, and Movement caps its length at 1.
	/// </summary>
	[Export] public Vector2 Direction = Vector2.Zero;
	/// <summary>
	/// Animation selection compares this exactly against Vector2.Up, Down, Left and Right, so it
	/// should hold one of those four vectors.
	/// </summary>
	[Export] public Vector2 FacingDirection = Vector2.Down;
	/// <summary>
	/// Flips only the direction used to choose animations, not movement.
	/// </summary>
	public bool ReverseFacingDirection = false;
	[Export] public CharacterInputMode InputMode = CharacterInputMode.Locked; 
	/// <summary>
	/// At 0, input is read every frame. Otherwise Direction is held between reads.
	/// </summary>
	public double InputTimeInterval = 0.0; // Time between input updates
	private double _inputTimeIntervalCounter = 0.0;
	private AnimatedSprite2D _anim = null;
	private Camera2D _camera = null;
	private CollisionShape2D _collision = null;
	[Export] public Node2D PathingTarget = null;
	/// <summary>
	/// Counted in seconds and decremented by PathfindTo in 10 ms steps.
	/// </summary>
	private float _pathingTimeout = 0.0f;
	/// <summary>
	/// The arrival distance: InputManager treats the target as reached at this distance or closer.
	/// </summary>
	[Export] private float _pathingRadius = 0.0f;
	[Export] private bool _pathingSnapOnArival = false;
	private bool _pathingLookHorizontal = false;
	[Export] public bool CanSwapTo = false;
	[Export] public bool HasAnimations = true;
	[Export] public bool HasStringSwapAnimations = false;
	[Export] public bool HasDeadAnimation = false;
	/// <summary>
	/// Characters with this set are left out of push-apart and do not block swaps.
	/// </summary>
	[Export] public bool CanGetCloseTo = false;
	[Export] public bool ImmuneToHoles = false;
	[Export] public Characters Character = Characters.NONE;

	[Export] public bool HasBattleAnimation = false;
	public bool UseBattleAnimation = false;
	[Export] public bool HasAttackAnimation = false;
	/// <summary>
	/// The Scheduled flags are one-shot: AnimationController clears each when it starts the
	/// matching clip.
	/// </summary>
	public bool AttackAnimationScheduled = false;
	[Export] public bool HasDamageAnimation = false;
	public bool DamageAnimationScheduled = false;
	[Export] public bool HasDefendAnimation = false;
	public bool IsDefending = false;

	/// <summary>
	/// The sprite is fetched only when HasAnimations is set, so the animation and hide/show code
	/// depend on that flag. _Process uses _camera without a null check, so a Camera2D child is
	/// needed.
	/// </summary>
	public override void _Ready()
	{
		if(HasAnimations)
		{
			_anim = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
		}

		_camera = GetNode<Camera2D>("Camera2D");
		// Make sure that player controler is the only one with camera enabled on start (needed for debug?)
		_camera.Enabled = InputMode == CharacterInputMode.Player || InputMode == CharacterInputMode.PlayerLeftRight;
		_collision = GetNode<CollisionShape2D>("CollisionShape2D");
	}

	/// <summary>
	/// Clearing PathingTarget makes a PathfindTo still awaiting on this character return true at
	/// its next poll. The receiver takes over the giver's mode and the giver is locked; cameras are
	/// exchanged only when both exist.
	/// </summary>
	public void SwapFrom(CharacterController from)
	{
		if(_camera != null && from._camera != null)
		{
			_camera.Enabled = true;
			from._camera.Enabled = false;
		}
		PathingTarget = null;
		this.InputMode = from.InputMode;
		from.InputMode = CharacterInputMode.Locked;
	}

	public void SetCameraOffset(Vector2 offset)
	{
		if(_camera != null)
		{
			_camera.Offset = offset;
		}
	}

	public Vector2 GetCameraOffset()
	{
		if(_camera != null)
		{
			return _camera.Offset;
		}
		else
		{
			return new Vector2(0, 0);
		}
	}

	public void SetCameraZoomMultiplier(float mul)
	{
		// Uses Godot's dynamic Set by property name, so it has an effect only if the camera
		// carries a property with that name.
		_camera?.Set("zoom_multiplier", mul);
	}

	public override void _Process(double delta)
	{
		// Input is read first so that facing and animation in the same frame see the new
		// Direction.
		InputManager(delta);

		if(Direction.Length() > 0)
		{
			// With the horizontal flag, any negative X faces Left and anything else faces Right.
			// For example, Direction (-3, 10) normally gives Down through GetDirection, but gives
			// Left here.
			FacingDirection = _pathingLookHorizontal ? (Direction.X < 0 ? Vector2.Left : Vector2.Right) : GetDirection(Direction);
		}

		AnimationController();

		// Only the character holding the enabled camera reacts to the swap press.
		if(_camera.Enabled && SinglePressInputs.GetPressedSwapCharacter())
		{
			SceneTree tree = GetTree();
			Godot.Collections.Array<Node> Children = tree.CurrentScene.GetChildren();

			// Search only scene children after (in Tree structure) our own character
			// Hope it wont piss me off later
			bool foundCurrent = false;
			// foundCurrent stays true after the first pass, so the second pass wraps around to
			// nodes listed before this one. With children [A, this, B], the first pass checks B,
			// and the second checks A and then B again.
			for(int i = 0; i < 2; i++)
			{
				foreach(Node node in Children)
				{
					if(node == this)
					{
						foundCurrent = true;
						continue;
					}

					if(!foundCurrent)
						{continue;}

					
					CharacterController character_controller = 
						(node != this && node is CharacterController character && character.CanSwapTo) 
						? character 
						: null;

					// A candidate must be within 200 units.
					if(character_controller != null && character_controller.GlobalPosition.DistanceTo(this.GlobalPosition) < 200)
					{
						bool hasCharacterOnTop = false;
						foreach(Node child in Children)
						{
							CharacterController character_child = 
								(node != child && child is CharacterController character_child2) 
								? character_child2 
								: null;
							
							// A candidate is refused if its collision shape overlaps any other
							// character that lacks CanGetCloseTo, including the current character.
							if(node != child && character_child != null && character_child.CanGetCloseTo == false &&
							(character_controller.GetCollisionShape()).Shape.Collide(
								character_controller.GetCollisionShape().GlobalTransform, 
								character_child.GetCollisionShape().Shape, 
								character_child.GetCollisionShape().GlobalTransform))
							{
								hasCharacterOnTop = true;
								break;
							}
						}
						if(!hasCharacterOnTop)
						{
							// Returning right away limits each press to one swap.
							character_controller.SwapFrom(this);
							return;
						}
					}
				}
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		// Snap to pathing target
		if(InputMode == CharacterInputMode.Pathfind && PathingTarget != null)
		{
			// Within 100 units, and when the offset is more horizontal than vertical, the walker's
			// Y is nudged 0.5 per physics tick toward the target's row. For example, an offset of
			// (60, 10) moves it down.
			if(PathingTarget.GlobalPosition.DistanceTo(this.GlobalPosition) < 100 &&
				Mathf.Abs(PathingTarget.GlobalPosition.Y - this.GlobalPosition.Y) <
				Mathf.Abs(PathingTarget.GlobalPosition.X - this.GlobalPosition.X)
				)
			{
				if(PathingTarget.GlobalPosition.Y > this.GlobalPosition.Y)
				{
					this.GlobalPosition += new Vector2(0, 0.5f);
				}
				if(PathingTarget.GlobalPosition.Y < this.GlobalPosition.Y)
				{
					this.GlobalPosition -= new Vector2(0, 0.5f);
				}
			}
		}

		// Movement pauses while locked or while the stringDownEnd clip plays.
		if(this.InputMode != CharacterInputMode.Locked &&
		(_anim == null || _anim.Animation != "stringDownEnd"))
		{
			this.Movement();
			if(Input.GetActionStrength("Debug_NoClip") > 0)
			{
				// The debug no-clip action moves the body directly by a fraction of Velocity,
				// skipping collision.
				this.GlobalPosition += this.Velocity * 0.05f;
			}
			else
			{
				this.MoveAndSlide();
			}
		}

		// Push-apart runs only for the keyboard-controlled character.
		if(InputMode == CharacterInputMode.Player && !CanGetCloseTo)
		{
			// If dist between any other is very small (character collison is 16)
			// Push away slighly
			int radius = 16;
			SceneTree tree = GetTree();
			Godot.Collections.Array<Node> Children = tree.CurrentScene.GetChildren();
			foreach(Node child in Children)
			{
				CharacterController character_child = 
					(child != this && child is CharacterController character_child2) 
					? character_child2 
					: null;

				// For example, at distance 10 the push is 16 - 10 = 6 units straight away,
				// restoring a gap of 16. The break handles one neighbour per frame.
				if(character_child != null && character_child.CanGetCloseTo == false && character_child.GlobalPosition.DistanceTo(this.GlobalPosition) < radius)
				{
					Vector2 push_direction = (this.GlobalPosition - character_child.GlobalPosition).Normalized();
					float push_amount = (radius) - (character_child.GlobalPosition.DistanceTo(this.GlobalPosition));
					this.GlobalPosition += push_direction * push_amount;
					break;
				}
			}
		}

		if(!ImmuneToHoles)
		{
			// Avoid Holes
			SceneTree tree = GetTree();
			Godot.Collections.Array<Node> Children = tree.CurrentScene.GetChildren();

			// Takes the first Hole among the scene's direct children, as a gate and as the owner
			// of the shape scaled below.
			Hole hole = (Hole)Children.FirstOrDefault(x => x is Hole);

			if(hole != null)
			{
				CircleShape2D circle = (CircleShape2D)hole.GetCollisionShape().Shape;
				// The circle is changed in place and multiplied back by 10 after the loop, so any
				// change here must keep the two scalings paired.
				circle.Radius *= 0.1f; // Don't ask me why this works or any other minor detail

				int radius = 12;
				// Get di List and FOR each one
				foreach(Node child in Children)
				{
					Hole hole2 = 
						(child != this && child is Hole hole3) 
						? hole3 
						: null;

					// Every hole whose centre is within 12 units pushes. There is no break, so
					// several nearby holes can each move the character in one frame.
					if(hole2 != null && hole2.GlobalPosition.DistanceTo(this.GlobalPosition) < radius)
					{
						// Checks if there nothing to prevent the push away
						bool hasCharacterOnTop = false;
						foreach(Node child2 in Children)
						{
							CharacterController character_child = 
								(child != child2 && child2 is CharacterController character_child2) 
								? character_child2 
								: null;
							
							// A hole counts as covered when a hole-immune character's shape
							// overlaps it, and then no push happens.
							if(child != child2 && character_child != null && character_child.ImmuneToHoles == true &&
							(character_child.GetCollisionShape()).Shape.Collide(
								character_child.GetCollisionShape().GlobalTransform, 
								hole2.GetCollisionShape().Shape, 
								hole2.GetCollisionShape().GlobalTransform))
							{
								hasCharacterOnTop = true;
								break;
							}
						}

						if(!hasCharacterOnTop)
						{
							// For example, at 5 units from the centre the push is 7 units outward.
							Vector2 push_direction = (this.GlobalPosition - hole2.GlobalPosition).Normalized();
							float push_amount = (radius) - (hole2.GlobalPosition.DistanceTo(this.GlobalPosition));

							this.GlobalPosition += push_direction * push_amount;
						}
					}
				}

				circle.Radius *= 10;
			}
		}
	}

	/// <summary>
	/// Stops the body and faces the dominant axis. A tie goes to the vertical axis, so (1, 1) faces
	/// Down and a zero vector also faces Down.
	/// </summary>
	public void LockTo(Vector2 direction)
	{
		InputMode = CharacterInputMode.Locked;
		Direction = Vector2.Zero;
		this.Velocity = Vector2.Zero;
		direction = direction.Normalized();
		if (Math.Abs(direction.X) > Math.Abs(direction.Y))
		{
			FacingDirection = direction.X < 0 ? Vector2.Left : Vector2.Right;
		}
		else
		{
			FacingDirection = direction.Y < 0 ? Vector2.Up : Vector2.Down;
		}
	}

	public void SetSpeed(float speed)
	{
		_currentMoveSpeed = speed;
	}
	public void SetSpeedDefault()
	{
		_currentMoveSpeed = this.MoveSpeed;
	}

	// Facilitator
	public void LockToNode(Node2D target)
	{
		// Computes the offset from this body to the node and locks facing that way.
		LockTo(target.GlobalPosition - GlobalPosition);
	}

	public void LookTo(Vector2 direction)
	{
		direction = direction.Normalized();
		if (Math.Abs(direction.X) > Math.Abs(direction.Y))
		{
			FacingDirection = direction.X < 0 ? Vector2.Left : Vector2.Right;
		}
		else
		{
			FacingDirection = direction.Y < 0 ? Vector2.Up : Vector2.Down;
		}
	}

	// Facilitator
	public void LookAt(Node2D target)
	{
		LookTo(target.GlobalPosition - GlobalPosition);
	}

	/// <summary>
	/// True when facing matches either the horizontal or the vertical side of the target, with a
	/// zero X counting as Right. A target up and to the right matches both Up and Right.
	/// </summary>
	public bool LookingAtNode(Node2D target)
	{
		Vector2 direction = (target.GlobalPosition - GlobalPosition).Normalized();
		return FacingDirection == (direction.X < 0 ? Vector2.Left : Vector2.Right) || FacingDirection == (direction.Y < 0 ? Vector2.Up : Vector2.Down);
	}

	public void TeleportTo(Node2D target)
	{
		GlobalPosition = target.GlobalPosition;
	}

	public void LegacyPathfindTo(Node2D target, int timeout, int radius)
	{
		// A bit ugly i know, since i want to make the call to PathfindTo without await
		_ = PathfindTo(target, timeout, radius, false, false);
	}

	// Use with await to wait for pathfinding to finish
	public async Task<bool> PathfindTo(Node2D target, int timeout, int radius, bool continuous = false, bool snap = false)
	{
		// Lazy supposition that character must lock into another if too close

		SceneTree tree = GetTree();
		// Moves the target node itself onto the row of a character within 100 units that is less
		// than 10 units off vertically. The shuffle makes the choice random when several qualify.
		Godot.Collections.Array<Node> Children = tree.CurrentScene.GetChildren();
		Children.Shuffle();
		foreach(Node child in Children)
		{
			CharacterController character_child = 
				(child != this && child != target && child is CharacterController character_child2) 
				? character_child2 
				: null;

			if(character_child != null && character_child.GlobalPosition.DistanceTo(target.GlobalPosition) < 100 &&
			Mathf.Abs(character_child.GlobalPosition.Y - target.GlobalPosition.Y) < 10)
			{
				target.GlobalPosition = new Vector2(target.GlobalPosition.X, character_child.GlobalPosition.Y);
				break;
			}
		}
		
		InputMode = continuous ? CharacterInputMode.ContinuousPathfind : CharacterInputMode.Pathfind;
		this.PathingTarget = target;
		this._pathingTimeout = timeout;
		this._pathingRadius = radius;
		this._pathingSnapOnArival = snap;

		int timeStep = 10; // In ms

		// Polls every 10 ms. A timeout of 3 gives about 300 polls. In continuous mode the target
		// is never cleared on arrival, so only the timeout or an outside clear ends the wait.
		while(true)
		{
			await Task.Delay(timeStep);
			// A cleared target means arrival in Pathfind mode, or a swap or other caller. Any of
			// these returns true, while a timeout returns false. A walker that a swap has given
			// another mode keeps it.
			if(PathingTarget == null) // If Pathfinding changed without the timeout
			{
				if(InputMode == CharacterInputMode.Pathfind || InputMode == CharacterInputMode.ContinuousPathfind)
					InputMode = CharacterInputMode.Locked; // To finish the Direction reset and prevent it 
				return true;
			}
			_pathingTimeout -= timeStep / 1000.0f;
			if(_pathingTimeout <= 0)
			{
				break;
			}
		}
		// On timeout the walker is locked and the result is false.
		InputMode = CharacterInputMode.Locked;
		return false;
	}

	public Task<bool> PathfindTo(Node2D marker, int millisecondsBetweenNextPosition, int targetMinDistance)
	{
		// Forwards to the main overload with continuous and snap turned off.
		return PathfindTo(marker, millisecondsBetweenNextPosition, targetMinDistance, false, false);
	}

	// With shouldLookHorizontal the walker faces left or right, toward the target's side, while it walks
	public async Task<bool> PathfindTo(Node2D target, int timeout, float epsilon, bool forceWalk, bool shouldLookHorizontal)
	{
		_pathingLookHorizontal = shouldLookHorizontal;
		// The epsilon is truncated to an int, so 12.7 becomes a radius of 12. The
		// horizontal-facing flag is reset once the walk ends either way.
		bool reached = await PathfindTo(target, timeout, (int)epsilon, false, false);
		_pathingLookHorizontal = false;
		return reached;
	}

	public void LegacySetInputMode(string inputMode)
	{
		// Enum.Parse is case-sensitive and throws on a name that is not in the enum.
		InputMode = Enum.Parse<CharacterInputMode>(inputMode);
		GD.Print("InputMode: "+InputMode.ToString());
	}

	private void Movement()
	{
		float walkMultiplier = 1.0f;
		if(Input.GetActionStrength("Debug_Skip") > 0)
		{
			walkMultiplier *= 5.0f;
		}
		// LimitLength caps Direction at length 1. So with speed 100, a pathfinding offset of (300,
		// 0) becomes a velocity of (100, 0), while a shrunken arrival Direction gives a crawl.
		this.Velocity = Direction.LimitLength() * this._currentMoveSpeed * walkMultiplier;
	}

	private void InputManager(double delta)
	{
		// Counts down by frame time. With an interval of 0.2, input is read about five times a
		// second and Direction is held in between.
		_inputTimeIntervalCounter -= delta;
		if(_inputTimeIntervalCounter > 0)
			{return; }
		_inputTimeIntervalCounter = InputTimeInterval;

		if(InputMode == CharacterInputMode.Player)
		{
			float x = Input.GetActionStrength("Game_Right") - Input.GetActionStrength("Game_Left");
			float y = Input.GetActionStrength("Game_Backward") - Input.GetActionStrength("Game_Forward");
			Direction = new Vector2(x, y).Normalized();
		}
		else if(InputMode == CharacterInputMode.PlayerLeftRight)
		{
			float x = Input.GetActionStrength("Game_Right") - Input.GetActionStrength("Game_Left");
			Direction = new Vector2(x, 0).Normalized();
		}
		else if(InputMode == CharacterInputMode.Pathfind || InputMode == CharacterInputMode.ContinuousPathfind)
		{
			if(this.PathingTarget == null)
			{
				this.Direction = Vector2.Zero;
				return;
			}
			// In Pathfind mode, clearing the target makes PathfindTo return true at its next poll.
			// In continuous mode the target is kept and checked again each read.
			if((this.PathingTarget.GlobalPosition - GlobalPosition).Length() <= _pathingRadius)
			{
				if(_pathingSnapOnArival)
				{
					GlobalPosition = this.PathingTarget.GlobalPosition;
				}
				if(this.InputMode == CharacterInputMode.Pathfind)
				{
					this.PathingTarget = null;
				}
				// Direction is kept nonzero so _Process keeps the last facing instead of resetting
				// it; shrunk below length 1, it also slows the walker to a stop.
				this.Direction *= 0.01f;
			}
			else
				this.Direction = this.PathingTarget.GlobalPosition - GlobalPosition;
		}
		else
		{
			// Any other mode, Locked included, zeroes both Direction and Velocity.
			this.Direction = Vector2.Zero;
			this.Velocity = Vector2.Zero; // Stop
		}
	}

	/// <summary>
	/// Checks in priority order: dead, string swap, attack, defend, damage, then walk or idle. Each
	/// earlier case returns before the later ones.
	/// </summary>
	private void AnimationController()
	{
		if(_anim == null) {return; }

		// Needs GameState.Instance and a character other than NONE. A health of exactly 0 always
		// plays dead.
		if(HasDeadAnimation && Character != Characters.NONE && GameState.Instance.GetCharacterState(Character).GetHealth() == 0)
		{
			_anim.Play("dead");
			return;
		}


		// Without the camera, the sprite plays stringDownStart once and then loops stringDown. On
		// regaining the camera it plays stringDownEnd, which also halts movement in
		// _PhysicsProcess until that clip ends.
		if(HasStringSwapAnimations && _camera != null)
		{
			if(!_camera.Enabled)
			{
				if(_anim.Animation == "stringDownStart" && !_anim.IsPlaying())
				{
					_anim.Play("stringDown");
					return;
				}

				if(_anim.Animation != "stringDownStart" && _anim.Animation != "stringDown")
				{
					_anim.Play("stringDownStart");
					return;
				}
				return;
			}

			if(_anim.Animation == "stringDown")
			{
				_anim.Play("stringDownEnd");
				return;
			}
			if(_anim.Animation == "stringDownEnd" && _anim.IsPlaying())
			{
				return;
			}
		}

		Vector2 direction = FacingDirection;
		if(ReverseFacingDirection)
		{
			direction = direction * -1;
		}
		if(HasAttackAnimation)
		{
			if(AttackAnimationScheduled)
			{
				AttackAnimationScheduled = false;
				if(direction == Vector2.Up)
				{
					_anim.Play("attackUp");
				}
				else if(direction == Vector2.Down)
				{
					_anim.Play("attackDown");
				}
				else if(direction == Vector2.Left)
				{
					_anim.Play("attackLeft");
				}
				else if(direction == Vector2.Right)
				{
					_anim.Play("attackRight");
				}
				return;
			}

			// Dont care what if not playing, I know is boolean alrdy
			if(_anim.Animation.ToString().StartsWith("attack") && _anim.IsPlaying())
			{
				return;
			}
		}

		if(HasDefendAnimation)
		{
			// Defend is held for as long as IsDefending stays set, and the clip is restarted only
			// when a defend clip is not already playing.
			if(IsDefending)
			{
				// Dont care what if not playing, I know is boolean alrdy
				if(_anim.Animation.ToString().StartsWith("defend") && _anim.IsPlaying())
				{
					return;
				}
				else 
				{
					if(direction == Vector2.Up)
					{
						_anim.Play("defendUp");
					}
					else if(direction == Vector2.Down)
					{
						_anim.Play("defendDown");
					}
					else if(direction == Vector2.Left)
					{
						_anim.Play("defendLeft");
					}
					else if(direction == Vector2.Right)
					{
						_anim.Play("defendRight");
					}
					return;
				}
			}
		}

		if(HasDamageAnimation)
		{
			if(DamageAnimationScheduled)
			{
				DamageAnimationScheduled = false;
				if(direction == Vector2.Up)
				{
					_anim.Play("damageUp");
				}
				else if(direction == Vector2.Down)
				{
					_anim.Play("damageDown");
				}
				else if(direction == Vector2.Left)
				{
					_anim.Play("damageLeft");
				}
				else if(direction == Vector2.Right)
				{
					_anim.Play("damageRight");
				}
				return;
			}

			// Dont care what if not playing, I know is boolean alrdy
			if(_anim.Animation.ToString().StartsWith("damage") && _anim.IsPlaying())
			{
				return;
			}
		}

		if(direction == Vector2.Up)
		{
			// Only the up and down directions have dedicated battle clips. Left and right fall
			// back to their idle clips.
			if(Velocity != Vector2.Zero)  _anim.Play("upWalk");
			else if(HasBattleAnimation && UseBattleAnimation)  _anim.Play("battleUp");
			else  _anim.Play("upIdle");
		}
		else if(direction == Vector2.Down)
		{
			if(Velocity != Vector2.Zero)  _anim.Play("downWalk");
			else if(HasBattleAnimation && UseBattleAnimation)  _anim.Play("battleDown");
			else  _anim.Play("downIdle");
		}
		else if(direction == Vector2.Left)
		{
			
			if(Velocity != Vector2.Zero)  _anim.Play("leftWalk");
			else if(HasBattleAnimation && UseBattleAnimation)  _anim.Play("leftIdle");
			else  _anim.Play("leftIdle");
		}
		else if(direction == Vector2.Right)
		{
			if(Velocity != Vector2.Zero)  _anim.Play("rightWalk");
			else if(HasBattleAnimation && UseBattleAnimation)  _anim.Play("rightIdle");
			else  _anim.Play("rightIdle");
		}
	}

	public void HideCharacter()
	{
		// Needs _anim, so this works only on characters with HasAnimations.
		_anim.Visible = false;
	}

	public void ShowCharacter()
	{
		_anim.Visible = true;
	}

	public static Vector2 GetDirection(Vector2 vector2)
	{
		// Ties go to the horizontal axis, so (1, 1) gives Right, unlike LockTo and LookTo.
		if(Mathf.Abs(vector2.Y) > Mathf.Abs(vector2.X))
		{
			return vector2.Y > 0 ? Vector2.Down : Vector2.Up;
		}
		else
		{
			return vector2.X > 0 ? Vector2.Right : Vector2.Left;
		}
	}

	public CollisionShape2D GetCollisionShape()
	{
		return this._collision;
	}
}
