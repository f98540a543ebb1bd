using Godot;
using System.Collections;

/// <summary>
/// A tutorial step made by reflection from a data entry; TutorialRunner sets Event or Base before
/// running it.
/// </summary>
public abstract class TutorialCheckpoint
{
	public IEvent Event;
	// using this instead of the Event
	public Node Base;

	public abstract IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters);
}
