/*
 * Shows a titled pile of card copies in a Hand and runs the supplied close callback once, either
 * on a button press or on a left or right click while the mouse is over this control.
 */
using Godot;

public partial class CardPileView : Control
{
	[Export] public Label Label;
	[Export] public TextureButton TextureButton;
	[Export] public Hand Hand;

	public bool IsHovered { get; set; }
	
	private System.Action _onClose;
	private bool _isClosing;

	public override void _Ready()
	{
		Connect(SignalName.MouseEntered, new Callable(this, nameof(OnMouseEntered)));
		Connect(SignalName.MouseExited, new Callable(this, nameof(OnMouseExited)));
	}

	private void OnMouseEntered()
	{
		IsHovered = true;
	}

	private void OnMouseExited()
	{
		IsHovered = false;
	}

	public override void _Input(InputEvent @event)
	{
		// _isClosing is shared with the button handler, so onClose runs only once even if both
		// routes fire.
		if (IsHovered && !_isClosing && @event is InputEventMouseButton { ButtonIndex: MouseButton.Left or MouseButton.Right, Pressed: true })
		{
			_isClosing = true;
			_onClose?.Invoke();
		}
	}

	public void Initialize(Game game, System.Collections.Generic.IEnumerable<Card> cards, 
		string title, System.Action onClose)
	{
		Label.Text = Utu.Tr(title);
		
		Hand.CardsAreHidden = false;
		foreach (var c in cards)
		{
			var copy = CardFactory.CreateCopy(c);
			copy.SetEditMode(false);
			Hand.AddCard(copy);
			copy.Visible = true;
		}
		
		TextureButton.Pressed += () => 
		{
			if (!_isClosing)
			{
				_isClosing = true;
				onClose?.Invoke();
			}
		};

		// _Input reads this field. Before Initialize runs, a click on the hovered view sets
		// _isClosing but invokes nothing.
		_onClose = onClose;
	}
}
