/*
 * Plays a timed cutscene: the sprite bobs on an endless tween while two labels show falling
 * columns of binary characters, and after ten seconds both stop and the elevator journey is handed
 * on to its stored destination scene. The shared _running flag is the only link between the wait
 * in _Ready and the two animation loops.
 */
using Godot;
using System;
using System.Threading.Tasks;

public partial class FromCity : Node
{
    [Export] private Sprite2D _sprite;
    [Export] private RichTextLabel _matrixLabel1;
    [Export] private RichTextLabel _matrixLabel2;

    /// <summary>
    /// Read once per tick by every RunMatrixEffect loop, so clearing it ends each loop after its
    /// current frame.
    /// </summary>
    private bool _running = true;
    
    private const string MatrixChars = "01";

    private static readonly string[] EasterEggs = { "FOLLOW THE WHITE RABBIT" };

    public override async void _Ready()
    {
        var startPos = _sprite.Position;
        float bobAmount = 2f;

        var tween = GetTree().CreateTween();
        // With no count the tween repeats forever, so it must be killed explicitly before leaving.
        tween.SetLoops(); 

        tween.TweenProperty(_sprite, "position", startPos + new Vector2(0, bobAmount), 0.2f)
            .SetEase(Tween.EaseType.InOut)
            .SetTrans(Tween.TransitionType.Sine);
        tween.TweenProperty(_sprite, "position", startPos - new Vector2(0, bobAmount), 0.2f)
            .SetEase(Tween.EaseType.InOut)
            .SetTrans(Tween.TransitionType.Sine);

        // Started without await so both labels animate in parallel with the ten-second wait below.
        RunMatrixEffect(_matrixLabel1, 54, 150); // smaller columns and rows = screen can't contain the letter!
        RunMatrixEffect(_matrixLabel2, 54, 150);

        // stop after N seconds and proceed
        int seconds_to_elapse = 10;
        await Task.Delay(seconds_to_elapse * 1000);
        // Stopped before the scene swap so no loop writes to a label that is being freed.
        _running = false;
        tween.Kill();
        ElevatorTransition.Complete(this);
    }

    /// <summary>
    /// Each char becomes its code in base 2, padded to eight digits: 'A' (65) gives "01000001".
    /// </summary>
    private static string ToBinary(string text)
    {
        string binary = "";
        foreach (char c in text)
            binary += Convert.ToString((int)c, 2).PadLeft(8, '0');
        return binary;
    }

    private async Task RunMatrixEffect(RichTextLabel label, int columns, int rows)
    {
        if (label == null) return;

        
        char[][] grid = new char[rows][];
        for (int i = 0; i < rows; i++)
        {
            grid[i] = new char[columns];
            for (int j = 0; j < columns; j++)
            {
                grid[i][j] = ' ';
            }
        }

        int[] dropPositions = new int[columns];
        int[] dropLengths = new int[columns];
        string[] easterEggData = new string[columns];

        for (int i = 0; i < columns; i++)
        {
            // Starting at or above the top edge staggers the columns so they enter the grid at
            // different times.
            dropPositions[i] = GD.RandRange(-rows, 0); 
            dropLengths[i] = GD.RandRange(4, 12);    
            easterEggData[i] = null;
        }

        // The matrix effect
        while (_running)
        {
            for (int col = 0; col < columns; col++)
            {
                int head = dropPositions[col];           
                // Rows strictly between tail and head keep their characters as the trail; all
                // other rows except the head are blanked.
                int tail = head - dropLengths[col];       
                string egg = easterEggData[col];

                for (int row = 0; row < rows; row++)
                {
                    if (row == head)
                    {
                        if (egg != null)
                        {
                            // The head row picks the egg character, so the falling head writes
                            // the message bits down the column.
                            int eggIndex = head % egg.Length; 
                            // Rows are never negative here, so the remainder always lands inside
                            // the string.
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
                        // change occasionally for flickering trail
                        if (egg == null && GD.Randf() < 0.1f)
                            grid[row][col] = MatrixChars[GD.RandRange(0, MatrixChars.Length - 1)];
                    }
                    else
                    {
                        grid[row][col] = ' ';
                    }
                }

                dropPositions[col]++;

                // A column resets once its whole trail has left the grid: with 150 rows and length
                // 8, that happens when the head reaches 159.
                if (dropPositions[col] - dropLengths[col] > rows)
                {
                    dropPositions[col] = GD.RandRange(-10, -1);
                    if (GD.Randf() < 0.15f) // whoah this is the easter egg
                    {
                        string msg = EasterEggs[GD.RandRange(0, EasterEggs.Length - 1)];
                        easterEggData[col] = ToBinary(msg);
                        // The drop length equals the bit count, so the entire message stays
                        // visible as one trail; the 23-char message gives 184 bits, taller than
                        // the 150-row grid.
                        dropLengths[col] = easterEggData[col].Length;
                    }
                    else
                    {
                        easterEggData[col] = null;
                        dropLengths[col] = GD.RandRange(4, 12);
                    }
                }
            }

            // Render grid to label
            string text = "";
            for (int row = 0; row < rows; row++)
            {
                text += new string(grid[row]) + "\n";
            }
            label.Text = text;

            // Each tick moves every drop down one row, about 13 rows per second.
            await Task.Delay(75);
        }
    }
}
