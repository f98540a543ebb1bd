using Godot;

public partial class DevConsoleLineEdit : LineEdit
{
	
}
