/*
 * Checks CharacterController movement, swapping, pushing out of bodies and holes, pathfinding and
 * camera zoom, plus the health and inventory rules kept in GameState. Most tests build a small
 * scene of characters and markers through Game.Open, hold or press actions, step frames and
 * compare positions, facing, animation names and input modes. The last two tests work on GameState
 * alone. Distances such as 100 and 100/√2 are what the tests expect after 61 frames of holding a
 * key.
 */
using System.Threading.Tasks;
using Godot;
using Thecablepost.assets.areas._1_oubliette._1._4.assets;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Xunit;

public class CharacterTests
{
	private static string Animation(CharacterController c) => c.GetNode<AnimatedSprite2D>("AnimatedSprite2D").Animation;
	private static Camera2D Camera(CharacterController c) => c.GetNode<Camera2D>("Camera2D");

	[Fact]
	public void APlayerWalksWhileTheKeyIsHeld()
	{
		var game = new Game();
		CharacterController anten = null, locked = null, leftRight = null;
		game.Open(root =>
		{
			// One character for each case. Anten takes every direction, LeftRight moves only along
			// X, and Locked, given no input mode, is expected not to move.
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			locked = Game.Character(root, "Locked", Characters.NONE, 0, 500);
			leftRight = Game.Character(root, "LeftRight", Characters.NONE, 0, 1000, CharacterInputMode.PlayerLeftRight);
		});
		Game.Hold("Game_Right");
		Game.Hold("Game_Forward");
		game.Frame(61);
		// With Right and Forward both held, the 100 units of travel split evenly, 100/√2 ≈ 70.71
		// on X, so diagonal motion is normalized rather than summed.
		Assert.Equal(100 / System.MathF.Sqrt(2), anten.Position.X, 0.01);
		// PlayerLeftRight takes Right but ignores Forward: the full 100 on X, with Y still at
		// 1000.
		Assert.Equal(100, leftRight.Position.X, 0.01);
		Assert.Equal(1000, leftRight.Position.Y);
		Assert.Equal(Vector2.Zero, locked.Position - new Vector2(0, 500));
		Game.Release("Game_Forward");
		game.Frame(2);
		// After Forward is released the character faces Right and plays rightWalk. Releasing Right
		// as well switches to rightIdle, and the position holds over the next 10 frames.
		Assert.Equal(Vector2.Right, anten.FacingDirection);
		Assert.Equal("rightWalk", Animation(anten));
		Game.Release("Game_Right");
		game.Frame(2);
		Assert.Equal("rightIdle", Animation(anten));
		float x = anten.Position.X;
		game.Frame(10);
		Assert.Equal(x, anten.Position.X);
	}

	[Fact]
	public void SwapGoesToTheSwappableCharacterWithin200Pixels()
	{
		var game = new Game();
		CharacterController anten = null, teru = null, far = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player);
			far = Game.Character(root, "Far", Characters.NONE, 300, 0);
			teru = Game.Character(root, "Teru", Characters.TERU, 100, 0);
		});
		// Far can be swapped to but is 300 pixels away, beyond the 200 limit, so the first swap
		// press leaves Anten in control.
		far.CanSwapTo = true;
		game.Frame();
		game.Press("Game_SwapCharacter");
		Assert.Equal(CharacterInputMode.Player, anten.InputMode);

		// Teru, 100 pixels away, is within range. Control and the enabled camera both move to
		// Teru, and Anten is locked.
		teru.CanSwapTo = true;
		game.Press("Game_SwapCharacter");
		Assert.Equal(CharacterInputMode.Player, teru.InputMode);
		Assert.True(Camera(teru).Enabled);
		Assert.Equal(CharacterInputMode.Locked, anten.InputMode);
		Assert.False(Camera(anten).Enabled);
	}

	[Fact]
	public void APlayerIsPushedOutOfOtherCharactersAndHoles()
	{
		var game = new Game();
		CharacterController anten = null, other = null;
		Hole hole = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 10, 0, CharacterInputMode.Player);
			other = Game.Character(root, "Other", Characters.NONE, 0, 0);
			hole = new Hole { Name = "Hole", Position = new Vector2(500, 0) };
			Scenes.Add<CollisionShape2D>(hole, "CollisionShape2D").Shape = new CircleShape2D { Radius = 10 };
			root.AddChild(hole);
		});
		// Anten starts 10 pixels from Other and is pushed out along X to 16, leaving a 16-pixel
		// gap.
		game.Frame();
		Assert.Equal(new Vector2(16, 0), anten.Position);

		anten.Position = new Vector2(505, 0);
		// Placed 5 pixels right of the hole centre, Anten ends at 512, 12 pixels from it. The
		// hole's CircleShape2D radius still reads 10 afterwards.
		game.Frame();
		Assert.Equal(new Vector2(512, 0), anten.Position);
		Assert.Equal(10, ((CircleShape2D)hole.GetCollisionShape().Shape).Radius, 0.001);

		// Other, immune to holes and allowed close, sits on the hole centre. Anten at 505 is then
		// expected to stay where it is.
		other.ImmuneToHoles = true;
		other.CanGetCloseTo = true;
		other.Position = new Vector2(500, 0);
		anten.Position = new Vector2(505, 0);
		game.Frame();
		Assert.Equal(new Vector2(505, 0), anten.Position);
	}

	[Fact]
	public void PathfindToWalksToAMarkerAndLocksTheWalker()
	{
		var game = new Game();
		CharacterController teru = null;
		Marker2D marker = null, far = null;
		game.Open(root =>
		{
			teru = Game.Character(root, "Teru", Characters.TERU, 0, 0);
			marker = Game.Marker(root, "Marker", 0, 200);
			far = Game.Marker(root, "Far", 100000, 0);
		});
		// The task completes true on arrival within epsilon 5 of (0, 200). The mode is Pathfind
		// while walking and Locked afterwards, and the last step downward leaves Teru facing Down.
		Task<bool> walk = teru.PathfindTo(marker, 10, 5);
		game.Frame();
		Assert.Equal(CharacterInputMode.Pathfind, teru.InputMode);
		game.Until(() => walk.IsCompleted);
		Assert.True(walk.Result);
		Assert.Equal(CharacterInputMode.Locked, teru.InputMode);
		Assert.True(teru.Position.DistanceTo(marker.Position) <= 5);
		Assert.Equal(Vector2.Down, teru.FacingDirection);

		// With 1 as the second argument and a marker 100000 pixels away, the task is expected to
		// complete false, and Teru is still left Locked.
		Task<bool> timeout = teru.PathfindTo(far, 1, 5);
		game.Until(() => timeout.IsCompleted);
		Assert.False(timeout.Result);
		Assert.Equal(CharacterInputMode.Locked, teru.InputMode);
	}

	[Fact]
	public void ContinuousPathfindingFollowsAMovingTarget()
	{
		var game = new Game();
		CharacterController teru = null;
		Marker2D target = null;
		game.Open(root =>
		{
			teru = Game.Character(root, "Teru", Characters.TERU, 0, 0);
			target = Game.Marker(root, "Target", 0, 100);
		});
		// A fourth argument of true selects ContinuousPathfind. The walk goes on after arrival, so
		// when the target moves to (300, 100) Teru follows it, settles within 10 pixels at a speed
		// below 1 and keeps that mode.
		teru.PathfindTo(target, 999, 10, true);
		game.Until(() => teru.Position.DistanceTo(target.Position) <= 10);
		target.Position = new Vector2(300, 100);
		game.Until(() => teru.Position.DistanceTo(target.Position) <= 10);
		game.Frame(5);
		Assert.True(teru.Velocity.Length() < 1);
		Assert.True(teru.Position.DistanceTo(target.Position) <= 10);
		Assert.Equal(CharacterInputMode.ContinuousPathfind, teru.InputMode);
	}

	[Fact]
	public void TheElevatorWalkFacesLeftOrRightOnlyWhenAskedTo()
	{
		var game = new Game();
		CharacterController anten = null;
		Marker2D upRight = null, back = null;
		game.Open(root =>
		{
			anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0);
			upRight = Game.Marker(root, "UpRight", 60, -200);
			back = Game.Marker(root, "Back", 0, 0);
		});
		// The marker at (60, -200) lies mostly upward, yet with shouldLookHorizontal Anten faces
		// Right, the target's horizontal side, from early in the walk to its end.
		Task<bool> walk = anten.PathfindTo(upRight, 5000, epsilon: 2, forceWalk: false, shouldLookHorizontal: true);
		game.Frame(5);
		Assert.Equal(Vector2.Right, anten.FacingDirection);
		game.Until(() => walk.IsCompleted);
		Assert.True(walk.Result);
		Assert.Equal(Vector2.Right, anten.FacingDirection);

		// Without the flag, walking back from (60, -200) to the origin faces Down, the main
		// direction of travel.
		walk = anten.PathfindTo(back, 5000, epsilon: 2, forceWalk: false, shouldLookHorizontal: false);
		game.Frame(5);
		Assert.Equal(Vector2.Down, anten.FacingDirection);
		game.Until(() => walk.IsCompleted);
	}

	[Fact]
	public void TheCameraZoomFollowsTheMultiplier()
	{
		var game = new Game();
		CharacterController anten = null;
		// The camera comes in with a zoom of 2, and a multiplier of 0.5 gives 2 × 0.5 = 1 on each
		// axis.
		var camera = new CharacterCamera { Zoom = new Vector2(2, 2) };
		game.Open(root => anten = Game.Character(root, "Anten", Characters.ANTEN, 0, 0, CharacterInputMode.Player, camera));
		game.Frame();
		anten.SetCameraZoomMultiplier(0.5f);
		game.Frame();
		Assert.Equal(new Vector2(1, 1), camera.Zoom);
	}

	[Fact]
	public void HealthRules()
	{
		// The Game is created and then dropped; only its construction matters before
		// GameState.Instance is read.
		new Game();
		var anten = GameState.Instance.AntenState;
		GameState.Instance.InventoryState.Slots[2] = ItemType.TestHelmet;
		// With TestHelmet in slot 2 as armour, a 15-point hit costs 14 (100 to 86). SubtractHealth
		// returns false here, where Anten survives, and true when the 500-point hit takes health
		// to 0, where it stops.
		anten.ArmourSlot = 2;
		Assert.False(anten.SubtractHealth(15));
		Assert.Equal(86, anten.GetHealth());
		Assert.True(anten.SubtractHealth(500));
		Assert.Equal(0, anten.GetHealth());

		var teru = GameState.Instance.TeruState;
		// SetMaxHealth lowers current health to the new cap of 40, and AddHealth(100) does not go
		// past it.
		teru.SetMaxHealth(40);
		Assert.Equal(40, teru.GetHealth());
		teru.AddHealth(100);
		Assert.Equal(40, teru.GetHealth());
	}

	[Fact]
	public void AFullInventoryTakesNoMore()
	{
		new Game();
		// Ten items fill every slot, so the eleventh add returns false and the HealingPotion is
		// stored nowhere.
		for (int i = 0; i < 10; i++) Assert.True(InventoryUtils.AddToInventory(ItemType.TestItem));
		Assert.False(InventoryUtils.AddToInventory(ItemType.HealingPotion));
		Assert.DoesNotContain((ItemType?)ItemType.HealingPotion, GameState.Instance.InventoryState.Slots);
	}
}
