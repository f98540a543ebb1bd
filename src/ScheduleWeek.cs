/*
 * Marks a seven-day week strip: it clears each day's icons, adds a boss icon to the days RunInfo
 * flags as boss days, then an X icon to the days already passed this week.
 */
using Godot;

[Tool]
public partial class ScheduleWeek : Control
{
	[Export] public Control[] Days;

	public bool Process = true;

	public override void _Ready()
	{
		if (Engine.IsEditorHint() || !this.Process)
			return;

		this.ResetAll();

		for (int i = 1; i <= 7; i++)
		{
			if (!RunInfo.CoreLoopState.IsBossDay(i)) continue;
			var day = Days[i - 1];
			var icon = new TextureRect();
			icon.Texture = GD.Load<Texture2D>("res://Art/Textures/Schedule/Schedule_Boss_Texture.png");
			day.AddChild(icon);
			day.Visible = true;
		}
		// RunInfo.Day % 7 is the number of passed days, so day 9 marks the first two days and day
		// 7 marks none.
		for (int i = 0; i < RunInfo.Day % 7; i++)
		{
			var day = Days[i];
			var icon = new TextureRect();
			icon.Texture = GD.Load<Texture2D>("res://Art/Textures/Schedule/Schedule_X_Texture.png");
			day.AddChild(icon);
			day.Visible = true;
		}
	}

	private void ResetAll()
	{
		foreach (var day in this.Days)
		{
			day.Visible = true;

			var icons = day.GetChildren();
			for (int i = icons.Count - 1; i >= 0; i--)
			{
				var icon = icons[i];
				day.RemoveChild(icon);
				icon.QueueFree();
			}
		}
	}
}
