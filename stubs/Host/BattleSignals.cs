// Stand-in for what Godot's source generator writes for Battle's [Signal] delegates; the real build
// gets these from Godot.SourceGenerators, the stand-in build from this file.
partial class Battle
{
	public new class SignalName : global::Godot.Node2D.SignalName
	{
		public static readonly global::Godot.StringName @OnWin = "OnWin";
		public static readonly global::Godot.StringName @OnFlee = "OnFlee";
	}

	private global::Battle.OnWinEventHandler backing_OnWin;
	public event global::Battle.OnWinEventHandler @OnWin
	{
		add => backing_OnWin += value;
		remove => backing_OnWin -= value;
	}

	private global::Battle.OnFleeEventHandler backing_OnFlee;
	public event global::Battle.OnFleeEventHandler @OnFlee
	{
		add => backing_OnFlee += value;
		remove => backing_OnFlee -= value;
	}
}
