using Godot;
using System;
using System.Threading.Tasks;

public partial class FadeOutCanvas : Control
{
	public double FadeInIn = -1f;
	private ColorRect _fade;
	private double _fadeInInCounter = 0;

	public override void _Ready()
	{
		_fade = GetNode<ColorRect>("CanvasLayer/ColorRect");
	}

	/// <summary>
	/// Once FadeInIn is set above zero, the fade back starts after that many seconds and fires only
	/// once, because FadeInIn is reset to -1. The canvas frees itself once faded back.
	/// </summary>
	public override async void _Process(double delta)
	{
		if (FadeInIn > 0) {
			_fadeInInCounter += delta;
			if (_fadeInInCounter >= FadeInIn) {
				GD.Print("Fade back now");
				FadeInIn = -1;
				_fadeInInCounter = 0;
				await FadeIn(0.5f);
				QueueFree();
			}
		}
	}

	public async Task FadeOut(double time)
	{
		GD.Print("Starting fade out");
		var tween = GetTree().CreateTween();
		// The tween runs for half of the given time, so FadeOut(0.5) turns black in 0.25 seconds.
		tween.TweenProperty(_fade, "color", Color.FromHtml("#000000"), time/2);
		// Polls every 10 ms until the tween ends, so callers can await the whole fade.
		while (tween.IsRunning())
		{
			await Task.Delay(10);
		}
		tween.Kill();
		GD.Print("Completed fade out");
	}
	public async Task FadeIn(double time)
	{
		GD.Print("Starting fade in");
		var tween = GetTree().CreateTween();
		tween.TweenProperty(_fade, "color", Color.FromHtml("#00000000"), time/2);
		while (tween.IsRunning())
		{
			await Task.Delay(10);
		}
		tween.Kill();
		GD.Print("Completed fade in");
	}
}
