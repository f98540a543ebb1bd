/*
 * Builds and drives a dialogue box. A Create overload loads a packed scene, adds it under a
 * parent, shows or hides the video, name and image parts depending on which paths are non-empty,
 * then sets the text and places the box. SetDialogueText and SetImage resize the control to the
 * text panel plus 77 pixels of height. When UpdatePivot is set, they also move the pivot 100
 * pixels left of the panel's right edge, at that bottom line. SetPosition then aligns that pivot
 * with a target point. Appear and Disappear are coroutines that yield once per step until their
 * animation stops, so a caller must step them.
 */
using Godot;
using System.Collections;


public partial class TextBox : Control
{
	[Export] public Button NextButton;
	[Export] public Button PreviousButton;
	[Export] public Control NextButtonPanel;
	[Export] public Control PreviousButtonPanel;

	[Export] public Control VideoContainer;
	[Export] public VideoStreamPlayer VideoPlayer;
	[Export] public Control Blocker;
	[Export] public RichTextLabel Dialogue;

	[Export] private TextureRect Image;
	[Export] private Control ImageContainer;

	[Export] public Control TextPanelContainer;

	[Export] private AnimationPlayer AnimationPlayer;

	[Export] public Control Arrow;

	[Export] public RichTextLabel NameLabel;
	[Export] public TextureRect NameIcon;
	[Export] public Control NameContainer;

	[Export] public bool UpdatePivot = true;

	public void SetDialogueText(string text)
	{
		Dialogue.Text = Utu.Tr(text);

		// Reads the panel's current size, so a 400x120 panel gives a 400x197 box.
		Size = new Vector2(TextPanelContainer.Size.X, TextPanelContainer.Size.Y + 77);

		if (UpdatePivot)
		{
			// With that 400x120 panel the pivot becomes (300, 197), the point SetPosition later
			// lines up with its target.
			PivotOffset = new Vector2(TextPanelContainer.Size.X - 100, TextPanelContainer.Size.Y + 77);
		}
	}

	public void SetNextButtonVisibility(bool visible)
	{
		NextButtonPanel.Visible = visible;
	}

	public void SetPreviousButtonVisibility(bool visible)
	{
		PreviousButtonPanel.Visible = visible;
	}

	public void SetImage(Texture2D texture)
	{
		ImageContainer.Visible = texture != null;
		Image.Texture = texture;

		Size = new Vector2(TextPanelContainer.Size.X, TextPanelContainer.Size.Y + 77);

		if (UpdatePivot)
		{
			PivotOffset = new Vector2(TextPanelContainer.Size.X - 100, TextPanelContainer.Size.Y + 77);
		}
	}

	public void SetNameLabel(string name, Texture2D texture)
	{
		NameLabel.Text = Utu.Tr(name);
		NameIcon.Texture = texture;
	}

	public IEnumerator Appear()
	{
		Visible = true;
		AnimationPlayer.Play("TextBox_Appear_Animation");
		MusicManager.PlaySound("TextBox_Appear");

		// Validity is checked on every step, so the loop ends instead of touching a freed player
		// if the box goes away mid-animation.
		while (IsInstanceValid(AnimationPlayer) && AnimationPlayer.IsPlaying())
		{
			yield return null;
		}

		if (IsInstanceValid(AnimationPlayer))
		{
			AnimationPlayer.Play("TextBox_Idle_Animation");
		}
	}

	public IEnumerator Disappear(bool delete = true)
	{
		AnimationPlayer.Play("TextBox_Disappear_Animation");

		while (IsInstanceValid(AnimationPlayer) && AnimationPlayer.IsPlaying())
		{
			yield return null;
		}

		// With delete false the node stays in the tree after the animation ends.
		if (delete && IsInstanceValid(this))
		{
			QueueFree();
		}
	}

	public void SetPosition(Vector2 position)
	{
		// Subtracting the pivot puts the pivot at position. Only negative coordinates are clamped:
		// position (200, 150) with pivot (300, 197) gives (-100, -47), which becomes (0, 0).
		Vector2 position2 = position - PivotOffset;
		if (position2.X < 0f)
		{
			position2.X = 0f;
		}
		if (position2.Y < 0f)
		{
			position2.Y = 0f;
		}
		GlobalPosition = position2;
	}

	public static TextBox Create(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, Vector2 position, Node parent, string scenepath = "res://Art/UI/TextBox.tscn")
	{
		return Create(entry.Dialogue1, entry.TexturePath, entry.GetVideoPath(), entry.NameText, entry.NameIcon, position, parent, scenepath);
	}

	public static TextBox Create(string dialogue, string texturePath, string videoPath, string nameText, string nameIcon, Vector2 position, Node parent, string scenepath = "res://Art/UI/TextBox.tscn")
	{
		TextBox textBox = GD.Load<PackedScene>(scenepath).Instantiate() as TextBox;
		parent.AddChild(textBox);

		if (textBox.Blocker != null)
		{
			// The blocker shows exactly when a video path is given, whether or not the scene has a
			// VideoPlayer.
			textBox.Blocker.Visible = !string.IsNullOrEmpty(videoPath);
		}

		if (!string.IsNullOrEmpty(videoPath) && textBox.VideoPlayer != null)
		{
			textBox.VideoPlayer.Stream = GD.Load<VideoStream>(videoPath);
			textBox.VideoContainer.Visible = true;
		}
		else if (textBox.VideoPlayer != null)
		{
			textBox.VideoPlayer.Stream = null;
			textBox.VideoContainer.Visible = false;
		}

		// The name row shows only when both icon path and text are non-empty.
		bool showName = !string.IsNullOrEmpty(nameIcon) && !string.IsNullOrEmpty(nameText);

		textBox.NameContainer.Visible = showName;

		if (showName)
		{
			textBox.SetNameLabel(nameText, GD.Load<Texture2D>(nameIcon));
		}

		textBox.SetDialogueText(dialogue);

		// With an empty path SetImage is not called, so the image container keeps the visibility
		// it has in the scene.
		if (!string.IsNullOrEmpty(texturePath))
		{
			textBox.SetImage(GD.Load<Texture2D>(texturePath));
		}

		// Placement comes last because it uses the pivot that SetDialogueText and SetImage have
		// just computed.
		textBox.SetPosition(position);

		return textBox;
	}

	public static TextBox Create(string content, string texturePath, string videoPath, Vector2 position, Node parent, string scenepath = "res://Art/UI/TextBox.tscn")
	{
		return Create(content, texturePath, videoPath, null, null, position, parent, scenepath);
	}
}
