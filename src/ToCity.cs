/*
 * Plays a ten-second transition. A sprite bobs in an endless tween while two labels show falling
 * columns of 0s and 1s. After that, the loop flag is cleared, the tween is killed and
 * ElevatorTransition.Complete is called with this node.
 */
using Godot;
using System;
using System.Threading.Tasks;

public partial class ToCity : Node
{
	[Export] private Sprite2D _sprite;
	[Export] private RichTextLabel _matrixLabel1;
	[Export] private RichTextLabel _matrixLabel2;

	private bool _running = true;
	private const string MatrixChars = "01";
	private static readonly string[] EasterEggs = { "FOLLOW THE WHITE RABBIT" };

	public override async void _Ready()
	{
		// Bob animation
		Vector2 startPos = _sprite.Position;
		float bobAmount = 2f;

		var tween = GetTree().CreateTween();
		tween.SetLoops(); // infinite

		tween.TweenProperty(_sprite, "position", startPos + new Vector2(0, bobAmount), 0.2f)
			.SetEase(Tween.EaseType.InOut)
			.SetTrans(Tween.TransitionType.Sine);
		tween.TweenProperty(_sprite, "position", startPos - new Vector2(0, bobAmount), 0.2f)
			.SetEase(Tween.EaseType.InOut)
			.SetTrans(Tween.TransitionType.Sine);


		// These calls are not awaited, so each 54-by-150 grid animates on its own until _running
		// turns false.
		RunMatrixEffect(_matrixLabel1,54,150);
		RunMatrixEffect(_matrixLabel2,54,150);


		await Task.Delay(10000);
		
		_running = false;
		tween.Kill();
		ElevatorTransition.Complete(this);
	}
	
	/// <summary>
	/// Writes each character as eight binary digits, so the 23-character message becomes 184
	/// digits.
	/// </summary>
	private static string ToBinary(string text)
	{
		string result = "";
		foreach (char c in text)
			result += Convert.ToString((int)c, 2).PadLeft(8, '0');
		return result;
	}

	private async Task RunMatrixEffect(RichTextLabel label, int columns, int rows)
	{
		if (label == null) return;

		char[][] grid = new char[rows][];
		for (int i = 0; i < rows; i++)
		{
			grid[i] = new char[columns];
			for (int j = 0; j < columns; j++)
				grid[i][j] = ' ';
		}

		int[] dropPositions = new int[columns];
		int[] dropLengths = new int[columns];
		string[] easterEggData = new string[columns];

		for (int i = 0; i < columns; i++)
		{
			dropPositions[i] = GD.RandRange(-rows, 0);
			dropLengths[i] = GD.RandRange(4, 12);
			easterEggData[i] = null;
		}

		while (_running)
		{
			for (int col = 0; col < columns; col++)
			{
				int head = dropPositions[col];
				// Rows strictly between tail and head are the trail. They keep their old
				// character, and for ordinary drops they flicker to a new digit 10% of the time.
				int tail = head - dropLengths[col];
				string egg = easterEggData[col];

				for (int row = 0; row < rows; row++)
				{
					if (row == head)
					{
						if (egg != null)
						{
							// For easter egg, row content is determined by position along the string
							int eggIndex = head % egg.Length;
							if (eggIndex >= 0 && eggIndex < egg.Length)
								grid[row][col] = egg[eggIndex];
							else
								grid[row][col] = MatrixChars[GD.RandRange(0, MatrixChars.Length - 1)];
						}
						else
						{
							grid[row][col] = MatrixChars[GD.RandRange(0, MatrixChars.Length - 1)];
						}
					}
					else if (row > tail && row < head)
					{
						if (egg == null && GD.Randf() < 0.1f)
							grid[row][col] = MatrixChars[GD.RandRange(0, MatrixChars.Length - 1)];
					}
					else
					{
						grid[row][col] = ' ';
					}
				}

				dropPositions[col]++;
				// A drop restarts only after its tail passes the bottom. With length 12, the head
				// must reach 163. It then restarts 1 to 10 rows above the top, and 15% of the time
				// it carries the binary message, with its length set to that string's length.
				if (dropPositions[col] - dropLengths[col] > rows)
				{
					dropPositions[col] = GD.RandRange(-10, -1);
					if (GD.Randf() < 0.15f)
					{
						string msg = EasterEggs[GD.RandRange(0, EasterEggs.Length - 1)];
						easterEggData[col] = ToBinary(msg);
						dropLengths[col] = easterEggData[col].Length;
					}
					else
					{
						easterEggData[col] = null;
						dropLengths[col] = GD.RandRange(4, 12);
					}
				}
			}

			string text = "";
			for (int row = 0; row < rows; row++)
			{
				text += new string(grid[row]) + "\n";
			}
			label.Text = text;

			// This gives roughly 13 frames a second, and _running is checked between frames.
			await Task.Delay(75);
		}
	}
}
