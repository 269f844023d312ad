/*
 * Runs a scripted train cutscene when a character triggers this interactable: Anten is locked,
 * both characters walk to markers, the camera zooms, Teru speaks, and the sideways train creeps
 * toward them. A panic sequence spins both characters while the train closes in, then control
 * returns to the player for a chase in which the train's Speed is tuned every tick from its
 * distance to Anten. Touching the train kills Anten and sends the game to the death screen. If
 * Anten survives, the train halts, more dialogue plays, the stop sign falls, its barrier moves,
 * and Teru follows Anten. All steps run in one awaited sequence whose order sets the pacing.
 */
using Godot;
using System;
using System.Threading.Tasks;
using Thecablepost.assets.areas._1_oubliette._1._6.train;
using Thecablepost.assets.characters;
using Thecablepost.assets.common;
using Thecablepost.assets.common.interactable;
using Thecablepost.assets.gui.dialogueCs;
using Thecablepost.assets.gui.hud;


namespace Thecablepost.assets.areas._1_oubliette._1._6.interactions._1._6._1_sideways_train
{
	public partial class SidewaysTrain : InteractableCs
	{
		[Export] private CharacterController _teru;
		[Export] private CharacterController _anten;
		[Export] private Marker2D _teruMarker1; // Marker to get Teru position
		[Export] private Marker2D _antenMarker1; // Marker to get Anten position
		[Export] private Marker2D _teruMarker2; // Marker to get Teru final position
		[Export] private Marker2D _antenMarker2; // Marker to get Anten final position
		[Export] private Train _sidewaysTrain; // Sideways train
		[Export] private Train _train1; // First train going to the hospital hub
		[Export] private Train _train2; // Second train going to the hospital hub
		[Export] private Hud _hud; // Hud
		[Export] private AudioStreamPlayer _music; // Music
		[Export] private AudioStreamPlayer _trainChaseMusic; // Chase Music
		[Export] Node2D _stopSign; // Stop Sign
		[Export] StaticBody2D _stopSignBarrier; // Stop Sign Barrier

		/// <summary>
		/// Source of the random facings used in the later part of the panic sequence.
		/// </summary>
		private Random _random;



		public override void _Ready()
		{
			SetupInteractable();
			_random = new Random();
			// Set as soon as the node is ready, before any interaction happens.
			GameState.Instance.DangerZone = true;
		}

		/// <summary>
		/// Because this is async void, awaiting the cutscene does not hold up the frame, so this
		/// method keeps running every frame while the cutscene plays.
		/// </summary>
		public override async void _Process(double delta)
		{
			// Debug keys
			// Used to skip dialogue
			if (Input.GetActionStrength("Debug_Skip") > 0 &&
			    _anten.GlobalPosition.Y > 1435f &&
			    CanTrigger)
			{
				// Debug skip only works while Anten is below Y 1435 and the interactable can still
				// trigger; it places both characters at one fixed point.
				_anten.GlobalPosition = new Vector2(1435, 2080);
				_teru.GlobalPosition = new Vector2(1435, 2080);
			}

			// Returns the triggering character, or null when nothing triggered this frame.
			CharacterController player = ProcessInteractable();
			if (player is not null)
			{
				await RunDialogue(player);
			}
		}

		/// <summary>
		/// Lowers the volume by 0.5 dB on each short sleep; from 0 dB that takes 158 steps to reach
		/// -79.
		/// </summary>
		private async Task FadeOutMusic()
		{
			while (_music.VolumeDb > -79f)
			{
				_music.VolumeDb -= 0.5f;
				await TheCablePostUtils.Sleep(2);
			}
		}

		private async Task RunDialogue(CharacterController player)
		{
			// Disable before starting the cutscene
			CanTrigger = false;
			// Not awaited, so the music fades while the cutscene goes on.
			_ = FadeOutMusic();
			_hud.Show = false;
			// Parks both hub trains at the origin with zero speed so they stay out of the scene.
			_train1.GlobalPosition = new Vector2(0, 0);
			_train1.Speed = 0f;
			_train2.GlobalPosition = new Vector2(0, 0);
			_train2.Speed = 0f;

			_anten.InputMode = CharacterInputMode.Locked;

			// Anten
			_anten.PathfindTo(_antenMarker1, 1000, 2, false, true);
			// Only Teru's path is awaited, so both characters walk at the same time and the
			// cutscene goes on once Teru arrives.
			await _teru.PathfindTo(_teruMarker1, 1000, 2, false, true);
			_anten.LockTo(Vector2.Up);
			_teru.LockTo(Vector2.Up);
			float offset_x = 0f;
			// About 70 steps take the zoom from 1 down to about 0.3, while the camera offset grows
			// by 0.4 each step to about 28.
			for (float i = 1f; i > 0.3f; i -= 0.01f)
			{
				await TheCablePostUtils.Sleep(1);
				_anten.SetCameraZoomMultiplier(i);
				offset_x += 0.4f;
				_anten.SetCameraOffset(new Vector2(offset_x, 0f));
			}

			{
				DialogueCsManager dialogue = new DialogueCsManager(this);
				await dialogue.RunDialogue(
					TheCablePostDialogueFrames.TeruDefault,
					"Teru",
					"Phew! I think we are almost at the end",
					"Next",
					"",
					10,
					100,
					0f,
					0f
				);
				dialogue.Close();
			}

			_sidewaysTrain.TurnOffLights();
			// Keeps the train's Y and moves it to X 1430, then waits two seconds before it starts
			// moving.
			_sidewaysTrain.GlobalPosition = new Vector2(1430, _sidewaysTrain.GlobalPosition.Y);
			await TheCablePostUtils.Sleep(2000);
			_sidewaysTrain.Speed = -20;
			// Waits until the train is no more than 200 units below Anten; the debug key snaps it
			// to that spot.
			while (_sidewaysTrain.GlobalPosition.Y > _anten.GlobalPosition.Y + 200)
			{
				await TheCablePostUtils.Sleep(1);
				// Debug keys
				if (Input.GetActionStrength("Debug_Skip") > 0)
				{
					_sidewaysTrain.GlobalPosition = new Vector2(_sidewaysTrain.GlobalPosition.X,
						_anten.GlobalPosition.Y + 200f);
				}
			}

			_sidewaysTrain.Speed = 0f;
			await TheCablePostUtils.Sleep(1000);
			_anten.LockTo(Vector2.Down);
			_teru.LockTo(Vector2.Down);
			await TheCablePostUtils.Sleep(2000);
			for (float i = 0.3f; i <= 1f; i += 0.01f)
			{
				await TheCablePostUtils.Sleep(1);
				_anten.SetCameraZoomMultiplier(i);
			}
			// Adding 0.01 many times as a float can stop just short of 1, so the zoom is set to
			// exactly 1 here.
			_anten.SetCameraZoomMultiplier(1f);

			// The delay shrinks 900, 720, 576, 460.8 and so on, giving 16 passes before it drops
			// to 30 or below. The first three passes turn the two characters to face each other
			// and then down; later passes pick random facings. After each pass the train is placed
			// i+50 below Anten, so it closes in as the delay shrinks.
			for (float i = 900; i > 30; i *= 0.8f)
			{
				// Debug keys
				if (Input.GetActionStrength("Debug_Skip") > 0)
				{
					// Debug skip also divides the delay by ten, which ends the loop within a few
					// passes.
					i *= 0.1f;
				}

				if (i > 500)
				{
					_anten.LockTo(Vector2.Right);
					_teru.LockTo(Vector2.Left);
					await TheCablePostUtils.Sleep((int)Math.Round(i));
					_anten.LockTo(Vector2.Down);
					_teru.LockTo(Vector2.Down);
					await TheCablePostUtils.Sleep((int)Math.Round(i));
				}
				else
				{
					_anten.LockTo(RandomDirection());
					_teru.LockTo(RandomDirection());
					await TheCablePostUtils.Sleep((int)Math.Round(i));
					_anten.LockTo(RandomDirection());
					_teru.LockTo(RandomDirection());
					await TheCablePostUtils.Sleep((int)Math.Round(i));
				}
				_sidewaysTrain.GlobalPosition = new Vector2(_sidewaysTrain.GlobalPosition.X, _anten.GlobalPosition.Y + i + 50);
			}
			_anten.LockTo(Vector2.Down);
			_teru.LockTo(Vector2.Down);
			await TheCablePostUtils.Sleep(500);
			_anten.LockTo(Vector2.Right);
			_teru.LockTo(Vector2.Left);
			await TheCablePostUtils.Sleep(500);
			_anten.LockTo(Vector2.Up);
			_teru.LockTo(Vector2.Up);

			// Start running like hell
			_anten.SetSpeed(200f);
			_teru.SetSpeed(200f);
			_anten.InputMode = CharacterInputMode.Player;
			// Teru's path to the final marker is not awaited, so Teru runs on his own while the
			// player steers Anten.
			_teru.PathfindTo(_teruMarker2, 1000, 5);
			_anten.MoveSpeed = 100;
			_teru.MoveSpeed = 100;
			await TheCablePostUtils.Sleep(500);

			for (float i = 1f; i > 0.6f; i -= 0.01f)
			{
				await TheCablePostUtils.Sleep(1);
				_anten.SetCameraZoomMultiplier(i);
			}

			await TheCablePostUtils.Sleep(500);
			
			_sidewaysTrain.Speed = -50;
			_trainChaseMusic.Playing = true;
			// The chase goes on while Anten is more than 5 units below the final marker and the
			// train is more than 50 below it.
			while (_anten.GlobalPosition.Y > _antenMarker2.GlobalPosition.Y + 5 &&
			       _sidewaysTrain.GlobalPosition.Y > _antenMarker2.GlobalPosition.Y + 50)
			{
				await TheCablePostUtils.Sleep(1);
				
				// Start chase music
				if (!_trainChaseMusic.Playing)
				{
					_trainChaseMusic.Play();
				}
				
				// Train speed logic
				if (_sidewaysTrain.Speed > -200f)
				{
					_sidewaysTrain.Speed -= 0.2f;
				}
				if (_sidewaysTrain.GlobalPosition.Y > _anten.GlobalPosition.Y + 150f)
				{
					_sidewaysTrain.Speed -= 1f;
				}
				if (_sidewaysTrain.GlobalPosition.Y > _anten.GlobalPosition.Y + 250f)
				{
					_sidewaysTrain.Speed -= 2f;
				}
				if (_sidewaysTrain.Speed < -160 &&
				    Math.Abs(_sidewaysTrain.GlobalPosition.Y - _anten.GlobalPosition.Y) < 120f)
				{
					_sidewaysTrain.Speed += 3f;
				}
				if (_sidewaysTrain.Speed < -120 &&
				    Math.Abs(_sidewaysTrain.GlobalPosition.Y - _anten.GlobalPosition.Y) < 80f)
				{
					_sidewaysTrain.Speed += 5f;
				}
				if (_sidewaysTrain.Speed < -100 && 
				    Math.Abs(_sidewaysTrain.GlobalPosition.Y - _anten.GlobalPosition.Y) < 50f)
				{
					_sidewaysTrain.Speed += 7f;
				}

				// Get hit by train logic
				if (_anten.GlobalPosition.Y > _sidewaysTrain.GlobalPosition.Y - 25f &&
				    GameState.Instance.GetCharacterState(Characters.ANTEN).SubtractHealth(9999))
				{
					TheCablePostUtils.GoDeathScreen(this);
					return;
				}
			}

			_trainChaseMusic.Playing = false;
			
			// Get caught at the end
			_anten.LockTo(Vector2.Down);
			_teru.LockTo(Vector2.Down);
			// Lets the train keep rolling until it is within 260 units of the final marker.
			while (_sidewaysTrain.GlobalPosition.Y > _antenMarker2.GlobalPosition.Y + 260f)
			{
				await TheCablePostUtils.Sleep(1);
			}

			_sidewaysTrain.Speed = 0f;
			{
				DialogueCsManager dialogue = new DialogueCsManager(this);
				await dialogue.RunDialogue(
					TheCablePostDialogueFrames.TeruNervous,
					"Teru",
					"Why has it stopped?",
					"",
					"",
					10,
					1000,
					0f,
					0f
				);
				dialogue.Close();
			}
			await TheCablePostUtils.Sleep(2000);
			for (float i = 0.6f; i > 0.25f; i -= 0.01f)
			{
				await TheCablePostUtils.Sleep(1);
				_anten.SetCameraZoomMultiplier(i);
			}
			await TheCablePostUtils.Sleep(3000);

			{
				DialogueCsManager dialogue = new DialogueCsManager(this);
				await dialogue.RunDialogue(
					TheCablePostDialogueFrames.TeruDefault,
					"Teru",
					"Oh",
					"Next",
					"",
					10,
					1000,
					0f,
					0f
				);
				dialogue.Close();
			}

			// A positive speed, the opposite sign of the chase speeds, for the train's next move.
			_sidewaysTrain.Speed = 20;
			await TheCablePostUtils.Sleep(2000);
			{
				DialogueCsManager dialogue = new DialogueCsManager(this);
				await dialogue.RunDialogue(
					TheCablePostDialogueFrames.TeruDefault,
					"Teru",
					"Wow that was really",
					"Next",
					"",
					10,
					1000,
					0f,
					0f
				);
				await dialogue.RunDialogue(
					TheCablePostDialogueFrames.TeruSmiling,
					"Teru",
					"off the rails",
					"Next",
					"",
					10,
					1000,
					0f,
					0f
				);
				dialogue.Close();
			}

			await TheCablePostUtils.Sleep(2000);

			// The Stop Sign falls over
			if (_stopSign is not null)
			{
				// Each sound player is added under the scene root and then played.
				var creakingSfx = new AudioStreamPlayer();
				creakingSfx.Stream = GD.Load<AudioStream>("res://assets/areas/1_oubliette/1.6/creaking_sign.wav");
				creakingSfx.Bus = "SFX";
				creakingSfx.VolumeDb = 0;
				GetTree().Root.AddChild(creakingSfx);
				creakingSfx.Play();
				
				// Tilts the sign 0.5 degrees per tick to -45, clamps it there, pauses one second,
				// and then snaps it flat to -90.
				while (_stopSign.RotationDegrees > -45f)
				{
					await TheCablePostUtils.Sleep(1);
					_stopSign.RotationDegrees -= 0.5f;
				}
				_stopSign.RotationDegrees = -45f;
				await TheCablePostUtils.Sleep(1000);
				_stopSign.RotationDegrees = -90;
				
				var metalPipeSfx = new AudioStreamPlayer();
				metalPipeSfx.Stream = GD.Load<AudioStream>("res://assets/areas/1_oubliette/1.6/metal_pipe.wav");
				metalPipeSfx.Bus = "SFX";
				metalPipeSfx.VolumeDb = 0;
				GetTree().Root.AddChild(metalPipeSfx);
				metalPipeSfx.Play();
			}

			// Remove Stop Sign StaticBody Barrier
			if (_stopSignBarrier is not null)
			{
				// Shifts the barrier to X 1404 and keeps its Y.
				_stopSignBarrier.GlobalPosition = new Vector2(1404, _stopSignBarrier.GlobalPosition.Y);
			}

			_anten.InputMode = CharacterInputMode.Player;
			// Hands control back to the player, with Teru set to follow Anten.
			_teru.PathfindTo(_anten, 9999999, 100, true);
		}

		private Vector2 RandomDirection()
		{
			// Next(1, 5) returns 1 to 4, and each value maps to one of the four directions.
			int i = _random.Next(1, 5);
			if (i == 1)
			{
				return Vector2.Up;
			}
			else if (i == 2)
			{
				return Vector2.Down;
			}
			else if (i == 3)
			{
				return Vector2.Left;
			}

			return Vector2.Right;
		}
	}
}
