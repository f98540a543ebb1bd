/*
 * Declares the console's storage paths and the state used by the rest of DevConsole: the
 * evaluation targets, the per-type wrapper map, the hidden-name sets, macros, logs, history and
 * cursor indices. Nearly all of it is static, so it is shared across instances and reachable from
 * the static SetContext.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Reflection;
using GC = Godot.Collections;

public partial class DevConsole
{
	/// <summary>
	/// Each file holds one entry per line and is read back with GetLine.
	/// </summary>
	private const string MacrosSavePath = "user://macros.devconsole";
	private const string LogSavePath = "user://logs.devconsole";
	private const string HistorySavePath = "user://history.devconsole";
	private static Global_DevConsoleContext _globalContext;
	public static DevConsole Instance;
	private static GodotObject _context;
	private Expression _expression = new Expression();
	private string _tempLine = "";
	private static Dictionary<Type, IDevConsoleContext> _contextMap = new Dictionary<Type, IDevConsoleContext>();
	private static HashSet<string> _inheritedContextMethodMap = new HashSet<string>();
	private static HashSet<string> _inheritedCurrentContextMethodMap = new HashSet<string>();
	private static Dictionary<string, string> _macros = new Dictionary<string, string>();
	private static List<string> _logs = new List<string>();
	private static List<string> _history = new List<string>();
	/// <summary>
	/// Counts steps back from the newest history entry: 0 means the box shows the user's own text,
	/// 1 the newest entry.
	/// </summary>
	private static int _relativeHistoryIndex = 0;
	private static int _suggestionIndex = 0;
	/// <summary>
	/// Static and non-public members are included, so listings and completions also show private
	/// members of the contexts.
	/// </summary>
	private static BindingFlags _methodBindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public
		| BindingFlags.NonPublic;
}
