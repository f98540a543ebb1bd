/*
 * Tracks which tutorial checkpoints are complete and starts checkpoint coroutines. Completed ids
 * live in a static set that is saved to tutorial.save, one id per line, after every change and
 * loaded back by LoadProgress. TryRun and TryRunOutsideEvent look up a checkpoint entry, check the
 * Running flag, completion and prerequisites, then create the checkpoint class named in the data
 * by reflection and run it. SetTutorialParameters must be called before a run, because every
 * checkpoint receives _parameters.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileAccess = Godot.FileAccess;

public static class TutorialRunner
{
	public class TutorialParameters
	{
		public StartScene StartScene;
	}
	
	public static bool Running = false;
	public static bool IsOnTutorialRun = false;
	private static TutorialParameters _parameters;
	/// <summary>
	/// Holds plain string ids, so re-completing a checkpoint adds no duplicate.
	/// </summary>
	private static HashSet<string> CompletedCheckpoints = new();
	private static string SaveGameDirectoryPath { get { return StartScene.SaveGameDirectoryPath; } }
	public static string SaveGameFilePath { get { return Path.Combine(SaveGameDirectoryPath, "tutorial.save"); } }
	
	/// <summary>
	/// These step ids contain "Start-Step", so ResetStartStepCheckpoints removes them. They do not
	/// start with "Combat-".
	/// </summary>
	public const string CHECKPOINT_STORY_TUTORIAL_BEFORE_COMBAT_IDENTIFIER = "Start-Step-1";
	public const string CHECKPOINT_COMBAT_TUTORIAL_COMBAT_IDENTIFIER = "Start-Step-2";
	
	public static void SetTutorialParameters(TutorialParameters parameters)
	{
		_parameters = parameters;
	}
	
	/// <summary>
	/// Adds the saved lines to the set without clearing it first. Returns false when no save file
	/// exists.
	/// </summary>
	public static bool LoadProgress()
	{
		if (!SaveExists()) { return false; }
		
		using (var file = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Read)) {
			while (file.GetPosition() < file.GetLength()) {
				string option = file.GetLine();
				CompletedCheckpoints.Add(option);
			}

			return true;
		}
	}
	
	public static void ResetAllCheckpoints()
	{
		CompletedCheckpoints.Clear();
		Save();
	}
	
	public static void ResetCheckpoints(params string[] checkpoints)
	{
		CompletedCheckpoints.RemoveWhere(x => checkpoints.Contains(x));

		Save();
	}

	public static void ResetCombatCheckpoints()
	{
		// Removes by prefix. For example, "Combat-Tutorial" would be removed, but "Start-Step-2"
		// stays.
		CompletedCheckpoints.RemoveWhere(x => x.StartsWith("Combat-"));
		
		Save();
	}

	public static void CompleteCheckpoint(string id)
	{
		GD.Print("Completed Checkpoint " + id);
		CompletedCheckpoints.Add(id);
		Save();
	}
	
	public static string CardPlayPhaseMessageOverride = "";
	
	/// <summary>
	/// Exits without running when the tutorial is off, the id is already complete (unless
	/// ignoreCheckpoints), or any prerequisite is missing. onComplete runs only after the
	/// checkpoint coroutine finishes.
	/// </summary>
	public static IEnumerator TryRun(string id, IEvent currentEvent, Action onComplete = null, bool ignoreCheckpoints = false)
	{
		if (!Running) { yield break; }
		if (!ignoreCheckpoints && CompletedCheckpoints.Contains(id)) { yield break; }
		GD.Print("Trying to run tutorial event " + id);
		// entry from data
		var entry = GameDb.TutorialCheckpointRepository.GetEntry(id);
		if (!HasCompletedCheckpointRequirements(entry.CheckpointRequirements)) { yield break; }
		GD.Print("Running tutorial event " + id);
		
		// reflection
		if (string.IsNullOrEmpty(entry.CheckpointType)) {
			GD.PrintErr("Failed " + id);
			yield break;
		}
		// CheckpointType must be a type name that Type.GetType can resolve to a TutorialCheckpoint
		// subclass with a parameterless constructor.
		var checkpoint = (TutorialCheckpoint)Activator.CreateInstance(Type.GetType(entry.CheckpointType));
		checkpoint.Event = currentEvent;
		yield return checkpoint.RunCheckpoint(entry, _parameters);
		onComplete?.Invoke();
	}
	
	/// <summary>
	/// Works like TryRun but has no ignoreCheckpoints option. It hands the checkpoint a Node
	/// through Base instead of an IEvent.
	/// </summary>
	public static IEnumerator TryRunOutsideEvent(string id, Node baseObject, Action onComplete = null)
	{
		if (!Running) { yield break; }
		if (CompletedCheckpoints.Contains(id)) { yield break; }
		GD.Print("Trying to run tutorial event " + id);
		// entry from data
		var entry = GameDb.TutorialCheckpointRepository.GetEntry(id);
		if (!HasCompletedCheckpointRequirements(entry.CheckpointRequirements)) { yield break; }
		GD.Print("Running tutorial event " + id);
		
		// reflection
		if (string.IsNullOrEmpty(entry.CheckpointType)) {
			GD.PrintErr("Failed " + id);
			yield break;
		}
		var checkpoint = (TutorialCheckpoint)Activator.CreateInstance(Type.GetType(entry.CheckpointType));
		checkpoint.Base = baseObject;
		yield return checkpoint.RunCheckpoint(entry, _parameters);
		onComplete?.Invoke();
	}

	private static bool HasCompletedCheckpointRequirements(List<string> requirements)
	{
		foreach (var prereq in requirements) {
			if (!CompletedCheckpoints.Contains(prereq)) { return false; }
		}
		
		return true;
	}

	public static bool HasCompletedCheckpoint(string checkpoint) => CompletedCheckpoints.Contains(checkpoint);

	public static void ResetStartStepCheckpoints()
	{
		CompletedCheckpoints.RemoveWhere(x => x.Contains("Start-Step"));
		Save();
	}
	
	private static readonly Vector2 _defaultHighlightOffset = new Vector2(30, 30);
	/// <summary>
	/// The highlight is grown by the offset on every side. For example, position (100,100), size
	/// (50,20) and the default offset (30,30) give global position (70,70) and size (110,80).
	/// </summary>
	public static Control CreateHighlight(Vector2 position, Vector2 size, Node parent, Vector2? borderOffset = null)
	{
		Vector2 _borderOffset = borderOffset.HasValue ? borderOffset.Value : _defaultHighlightOffset;
		Control highlight = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn").Instantiate() as Control;
		parent.AddChild(highlight);
		highlight.GlobalPosition = position - _borderOffset;
		highlight.Size = size + (_borderOffset * 2);
		
		return highlight;
	}
	
	public static void Save()
	{
		// if doesnt exist create
		if (!Directory.Exists(SaveGameDirectoryPath)) {
			Directory.CreateDirectory(SaveGameDirectoryPath);
		}
		
		// save
		using var file = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.WriteRead);
		if(CompletedCheckpoints != null) {
			foreach (var item in CompletedCheckpoints.ToList()) {
				file.StoreLine(item);
			}
		}
	}
	
	private static bool SaveExists()
	{
		return FileAccess.FileExists(SaveGameFilePath);
	}
}
