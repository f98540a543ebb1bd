/*
 * Runs an in-game developer console: a toggled overlay where typed lines are evaluated as Godot
 * Expressions, first against a global context object and then against the current context set
 * through SetContext. Objects whose exact type is registered are wrapped in a console context that
 * keeps the object as Base. Reflection over these targets feeds the !help listing and Tab
 * completion, and names coming from parent types are hidden. Every printed line goes to an
 * in-memory log and a log file, submitted lines also to a history walked with Up and Down, and
 * lines of the form "$name command" define macros saved to their own file.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
public partial class DevConsole : Control
{
	[Export]
	public LineEdit LineEdit { get; set; }
	[Export]
	public RichTextLabel Console { get; set; }
	[Export]
	public CanvasLayer CanvasLayer { get; set; }
	[Export]
	public bool Enabled { get; set; }
	public bool IsOpen => CanvasLayer.Visible;

	public override void _Ready()
	{
		_globalContext = new Global_DevConsoleContext();
		Instance = this;
		LineEdit.TextSubmitted += OnTextSubmitted;
		CanvasLayer.Visible = false;
		// SetupContextMap must run before any SetContext call, or registered types are not wrapped
		// and no wrapper names are hidden.
		SetupContextMap();
		Console.ScrollFollowing = true;
		LoadMacros();
		// LoadLogs replays the saved log into the label, while LoadHistory only refills the list
		// used by Up and Down.
		LoadLogs();
		LoadHistory();
		LineEdit.Connect("text_changed", Callable.From<string>(LineEditTextChanged));
	}

	public void LineEditTextChanged(string Text)
	{
		// Only the first "§" in the text is removed from the box.
		int i = Text.Find("§");
		if (i != -1)
		{
			LineEdit.Text = Text.Remove(i, 1);
		}
		// _tempLine keeps the text as typed, and Tab completion always builds from it, so repeated
		// Tab presses cycle candidates for the same prefix instead of completing the last
		// suggestion.
		_tempLine = Text;
		_suggestionIndex = 0;
	}

	private void SetupContextMap()
	{
		// Lookup in SetContext uses GetType(), so only these exact types are wrapped and
		// subclasses are not matched.
		_contextMap.Add(typeof(Game), new Game_DevConsoleContext());
		_contextMap.Add(typeof(CardEditor), new CardEditor_DevConsoleContext());

		// Members of the wrapper base class stay hidden from listings and completion. Its property
		// names go into the per-context set, which SetContext rebuilds.
		foreach (var method in typeof(DevConsoleContext).GetMethods(_methodBindingFlags))
		{
			_inheritedContextMethodMap.Add(method.Name);
		}
		foreach (var prop in typeof(DevConsoleContext).GetProperties(_methodBindingFlags))
		{
			_inheritedCurrentContextMethodMap.Add(prop.Name);
		}
	}

  	public override void _Input(InputEvent @event)
	{
		if (!Enabled) return;
		if (@event.IsActionReleased("dev_console_toggle"))
		{
			// The toggle acts on release, and the same event then falls through to the key
			// handling below.
			CanvasLayer.Visible = !CanvasLayer.Visible;
			if (CanvasLayer.Visible)
			{
				_relativeHistoryIndex = 0;
				_suggestionIndex = 0;
				LineEdit.GrabFocus();
				LineEdit.CaretColumn = LineEdit.Text.Length;
				// Restores the text that was in the box when the console was last closed.
				LineEdit.Text = _tempLine;
			}
            else
            {
				_tempLine = LineEdit.Text;
            }
		}

		if (CanvasLayer.Visible)
		{
			if (@event is InputEventKey keyEvent && keyEvent.Pressed)
			{
				if (keyEvent.Keycode == Key.Up)
				{
					// Entering history saves the unfinished line, so stepping back down past the
					// newest entry restores it.
					if (_relativeHistoryIndex == 0) _tempLine = LineEdit.Text;
					if (_relativeHistoryIndex < _history.Count)
					{
						_relativeHistoryIndex++;
						// With history [a, b, c], the first Up sets the index to 1 and shows
						// _history[2] = c, and the next shows b. The index stops at Count, the
						// oldest entry.
						LineEdit.Text = _history[_history.Count - _relativeHistoryIndex];
						LineEdit.CaretColumn = LineEdit.Text.Length;
					}
				}
				if (keyEvent.Keycode == Key.Down)
				{
					// Index 1 is the newest entry, so going below it returns to the saved line at
					// index 0.
					if (_relativeHistoryIndex > 1)
					{
						_relativeHistoryIndex--;
						LineEdit.Text = _history[_history.Count - _relativeHistoryIndex];
						LineEdit.CaretColumn = LineEdit.Text.Length;
					}
					else if (_relativeHistoryIndex == 1)
                    {
						_relativeHistoryIndex--;
						LineEdit.Text = _tempLine;
                    }
				}
				if (keyEvent.Keycode == Key.Tab)
				{
					var split = _tempLine.Split(" ");
					// Completion runs only while not browsing history. Split always returns at
					// least one element, and an empty last token matches every command.
					if (_relativeHistoryIndex == 0 && split.Count() > 0)
                    {
						var candidates = new List<string>();
						var endToken = split[^1];
						var allCommands = GatherAllCommands();
						foreach (var command in allCommands)
						{
							if (command.StartsWith(endToken))
                            {
								candidates.Add(command);
                            }
						}

						if (candidates.Count > 0)
						{
							// Only the last space-separated word is replaced. With candidates
							// [Heal, Health] for "Hea", the first Tab gives Heal, the second
							// Health, and the third wraps back to Heal.
							LineEdit.Text = _tempLine.Remove(_tempLine.Length - endToken.Length) + candidates[_suggestionIndex];
							LineEdit.CaretColumn = LineEdit.Text.Length;
							_suggestionIndex++;
						}
						if (_suggestionIndex >= candidates.Count) _suggestionIndex = 0;
					}
				}
			}
		}
	}

	private bool ShouldHideName(string methodName)
	{
		// Matching is by name only, so an own member that shares a name with an inherited one is
		// hidden too.
		return _inheritedCurrentContextMethodMap.Contains(methodName) || _inheritedContextMethodMap.Contains(methodName);
	}

	/// <summary>
	/// Builds the candidate list fresh on each Tab press: special commands, macro names, unhidden
	/// members of the current and global contexts, and for a wrapper its Base members prefixed
	/// "Base.". Duplicates are kept.
	/// </summary>
	public List<string> GatherAllCommands()
    {
		var list = new List<string>();
		list.Add("!help");
		list.Add("!macros");
		list.Add("!clear");

		foreach (var m in _macros)
        {
			list.Add(m.Key);
        }

		// _context is null until SetContext has run, so this throws before then.
		var contextType = _context.GetType();
		foreach (var method in contextType.GetMethods(_methodBindingFlags))
		{
			var name = method.Name.ToString();
			if (!ShouldHideName(name)) list.Add(name);
		}
		foreach (var prop in contextType.GetProperties(_methodBindingFlags))
		{
			var name = prop.Name.ToString();
			if (!ShouldHideName(name)) list.Add(name);
		}

		var globalContextType = _globalContext.GetType();
		foreach (var method in globalContextType.GetMethods(_methodBindingFlags))
		{
			var name = method.Name.ToString();
			if (!ShouldHideName(name)) list.Add(name);
		}
		foreach (var prop in globalContextType.GetProperties(_methodBindingFlags))
		{
			var name = prop.Name.ToString();
			if (!ShouldHideName(name)) list.Add(name);
		}

		if (_context is DevConsoleContext dce)
        {
			var baseContextType = dce.Base.GetType();
			foreach (var method in baseContextType.GetMethods(_methodBindingFlags))
			{
				var name = method.Name.ToString();
				list.Add("Base." + name);
			}
			foreach (var prop in baseContextType.GetProperties(_methodBindingFlags))
			{
				var name = prop.Name.ToString();
				if (!ShouldHideName(name)) list.Add("Base." + name);
			}
		}

		return list;
    }

	public static void SetContext(GodotObject contextObject)
	{
		// A registered type is replaced by its shared wrapper, which receives the object as Base.
		// The same wrapper instance is reused for every object of that type.
		if (_contextMap.TryGetValue(contextObject.GetType(), out var result))
		{
			result.SetBase(contextObject);
			_context = result as GodotObject;
		}
        else
        {
			_context = contextObject;
		}

		// Hidden names are rebuilt from the object's parent type, inherited members included, so
		// listings show mostly what the object's own class declares. contextObject must not be
		// null.
		var t = contextObject.GetType().BaseType;
		_inheritedCurrentContextMethodMap.Clear();
		foreach (var method in t.GetMethods(_methodBindingFlags))
		{
			_inheritedCurrentContextMethodMap.Add(method.Name);
		}
		foreach (var prop in t.GetProperties(_methodBindingFlags))
		{
			_inheritedCurrentContextMethodMap.Add(prop.Name);
		}
	}

	private bool TryParseMacro(string line, out string macroName, out string macroCommand)
	{
		if (line.StartsWith("$"))
		{
			// "$s SpawnCard(3)" gives the name "s" and the command "SpawnCard(3)". Everything
			// after the first space stays in the command, and a line without a space fails at
			// split[1].
			var split = line.Remove(0, 1).Split(" ", 2);
			macroName = split[0];
			macroCommand = split[1];
			return true;
		}
		macroName = "";
		macroCommand = "";
		return false;
	}

	public void SaveMacros()
    {
		// Visible here is this Control's flag, not the overlay's CanvasLayer. The file is
		// rewritten from the whole dictionary on each save.
		if (!Visible) throw new Exception("Can only save in Dev Console view!");
		using var file = FileAccess.Open(MacrosSavePath, FileAccess.ModeFlags.Write);
		foreach (var entry in _macros)
        {
			file.StoreLine(entry.Key + " " + entry.Value);
		}
	}

	public bool LoadMacros()
    {
		if (!FileAccess.FileExists(MacrosSavePath)) return false;
		using var file = FileAccess.Open(MacrosSavePath, FileAccess.ModeFlags.Read);
		_macros.Clear();
		while (file.GetPosition() < file.GetLength())
        {
			var line = file.GetLine();
			// Each line is split at its first space, matching the format SaveMacros writes. A
			// repeated name in the file makes Add throw.
			var split = line.Split(" ", 2);
			var macroName = split[0];
			var macroCommand = split[1];
			_macros.Add(macroName, macroCommand);
		}
        return true;
    }

	private void OnTextSubmitted(string command)
	{
		// The raw line is echoed and stored in history before any handling, even for macro
		// definitions and failing commands.
		PushToConsole(command, true);
		_relativeHistoryIndex = 0;

		var split = command.Split(' ');

		//CHECK MACRO PATTERN
		if (TryParseMacro(command, out string macroName, out string macroCommand))
		{
			// Defining an existing name overwrites it.
			_macros[macroName] = macroCommand;
			SaveMacros();
			PushToConsole($"Macro saved: {macroName}", false);
			LineEdit.Text = "";
			return;
		}

		//FIND MACRO
		if (_macros.TryGetValue(split[0], out var val))
        {
			// The macro body replaces the whole line, so words after the macro name are dropped.
			// split still holds the typed words for the checks below.
			command = val;
        }

		//SPECIAL COMMANDS
		if (split[0] == "!help")
        {
			var helpLines = new List<string>();
			helpLines.Add("Global Methods:");
			var globalType = _globalContext.GetType();
			foreach (var method in globalType.GetMethods(_methodBindingFlags))
			{
				if (ShouldHideName(method.Name)) continue;
				helpLines.Add("  " + ConstructMethodInfoString(method));
			}

			helpLines.Add("Context Methods:");
			var contextType = _context.GetType();
			foreach (var method in contextType.GetMethods(_methodBindingFlags))
			{
				if (ShouldHideName(method.Name)) continue;
				helpLines.Add("  " + ConstructMethodInfoString(method));
			}

            // "-b" anywhere on the line adds the wrapper's Base members.
            if (split.Any(x => x == "-b") && _context is DevConsoleContext dce)
            {
				var baseContext = dce.Base;
				helpLines.Add("Base Context Methods:");
				var baseContextType = baseContext.GetType();
				foreach (var method in baseContextType.GetMethods(_methodBindingFlags))
				{
					if (ShouldHideName(method.Name)) continue;
					helpLines.Add("  L " + ConstructMethodInfoString(method));
				}
			}

			PushToConsole(helpLines, false);
			LineEdit.Text = "";
        }
		else if (split[0] == "!macros")
        {
			PushToConsole("Saved Macros:", false);
			foreach (var entry in _macros)
            {
				PushToConsole($"{entry.Key} {entry.Value}", false);
			}
			LineEdit.Text = "";
        }
		else if (split[0] == "!clear")
        {
			ClearLogsAndHistory();
        }
        else
        {
			var args = split[1..];
			// Parse is given no input names, so an expression can only reach members of the object
			// passed to Execute.
			var exprError = _expression.Parse(command, null);
			if (exprError != Error.Ok)
			{
				PushToConsole(_expression.GetErrorText(), false);
				return;
			}

			//TRY FIND IN GLOBAL CONTEXT
			bool inGlobalContext = false;
			try
			{
				// The global context is tried first with errors suppressed. A failure there falls
				// through to the current context, which reports its own errors.
				var result = _expression.Execute(null, _globalContext, false);
				if (!_expression.HasExecuteFailed())
				{
					inGlobalContext = true;
					PushToConsole(result.ToString(), false);
					// The box is cleared only on success, so a failed command stays editable.
					LineEdit.Text = "";
				}
			}
			catch (Exception)
			{
			}

			//THEN FIND IN OBJECT CONTEXT
			if (!inGlobalContext)
            {
				try
				{
					var result = _expression.Execute(null, _context, true);
					if (!_expression.HasExecuteFailed())
					{
						PushToConsole(result.ToString(), false);
						LineEdit.Text = "";
					}
				}
				catch (Exception ex)
				{
					PushToConsole(ex.ToString(), false);
				}
			}
		}
	}

	private string ConstructMethodInfoString(System.Reflection.MethodInfo method)
	{
		var parameters = method.GetParameters();

		string paramsString = "(";
		// Parameters are joined with ", " and no trailing separator, and a method without
		// parameters gives "Name()".
		for (int i = 0; i < parameters.Length; i++)
		{
			paramsString += parameters[i].ToString();
			if (i < parameters.Length - 1) paramsString += ", ";

		}
		paramsString += ")";

		return method.Name + paramsString;
	}

	public void PushToConsole(string line, bool isUserInput = false)
	{
		_logs.Add(line);
		if (isUserInput) _history.Add(line);
		Console.AddText(line);
		Console.Newline();
		// Each call appends to the log file at once, and SaveLog throws unless this Control is
		// visible.
		SaveLog(new List<string>{ line }, isUserInput);
	}

	public void PushToConsole(List<string> lines, bool isUserInput = false)
	{
		foreach (var line in lines)
		{
			_logs.Add(line);
			if (isUserInput) _history.Add(line);
			Console.AddText(line);
			Console.Newline();
		}
		// This overload opens the files once for all lines.
		SaveLog(lines, isUserInput);
	}

	public void SaveLog(List<string> lines, bool isUserInput)
    {
		if (!Visible) throw new Exception("Can only save in Dev Console view!");
		// ReadWrite keeps existing content where Write would truncate it, and SeekEnd then makes
		// each call an append.
		var mode = FileAccess.FileExists(LogSavePath) ? FileAccess.ModeFlags.ReadWrite : FileAccess.ModeFlags.Write;
		using var file = FileAccess.Open(LogSavePath, mode);
		file.SeekEnd();
		foreach (var line in lines)
		{
			file.StoreLine(line);
		}

        if (isUserInput)
        {
			// Only user input is mirrored to the history file, which LoadHistory reads at startup.
			mode = FileAccess.FileExists(HistorySavePath) ? FileAccess.ModeFlags.ReadWrite : FileAccess.ModeFlags.Write;
			using var historyFile = FileAccess.Open(HistorySavePath, mode);
			historyFile.SeekEnd();
			foreach (var line in lines)
			{
				historyFile.StoreLine(line);
			}
		}
		
    }

	public bool LoadLogs()
    {
		if (!FileAccess.FileExists(LogSavePath)) return false;
		using var file = FileAccess.Open(LogSavePath, FileAccess.ModeFlags.Read);
		_logs.Clear();
		while (file.GetPosition() < file.GetLength())
        {
			var line = file.GetLine();
			_logs.Add(line);
			Console.AddText(line);
			Console.Newline();
		}
		file.Close();
		return true;
	}

	public void ClearLogsAndHistory()
	{
		Console.Clear();
		_logs.Clear();
		_history.Clear();
		if (FileAccess.FileExists(HistorySavePath))
		{
			// Opening in Write mode truncates, so these files are left empty rather than deleted.
			// Macros are not touched.
			using var historyFile = FileAccess.Open(HistorySavePath, FileAccess.ModeFlags.Write);
			historyFile.Close();
		}
		if (FileAccess.FileExists(LogSavePath))
		{
			using var logFile = FileAccess.Open(LogSavePath, FileAccess.ModeFlags.Write);
			logFile.Close();
		}
	}

	public bool LoadHistory()
    {
		if (!FileAccess.FileExists(HistorySavePath)) return false;

		using var file = FileAccess.Open(HistorySavePath, FileAccess.ModeFlags.Read);
		_history.Clear();
		while (file.GetPosition() < file.GetLength())
		{
			var line = file.GetLine();
			// History lines are not printed here, because the log file already holds them.
			_history.Add(line);
		}
		file.Close();
		return true;
	}
}
