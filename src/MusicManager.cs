/*
 * Static entry point that forwards calls to the one registered MusicController. PlayMusic and
 * PlayWithFadeOut throw InvalidOperationException when no controller has registered.
 * SetStreamArrayIndex selects an entry inside a named AudioStreamArray.
 */
using System;

public static class MusicManager
{
	private static MusicController _instance;

	public static void SetController(MusicController controller)
	{
		_instance = controller;
	}

	public static void PlayMusic(string name)
	{
		if (_instance == null)
		{
			throw new InvalidOperationException("No music controller");
		}
		_instance.PlayMusic(name);
	}

	public static void PlayWithFadeOut(float duration, string nextMusic = null)
	{
		if (_instance == null)
		{
			throw new InvalidOperationException("No music controller");
		}
		_instance.PlayWithFadeOut(duration, nextMusic);
	}

	public static void PlaySound(string name)
	{
		_instance.PlaySound(name);
	}

	public static Godot.AudioStream GetStream(string name)
	{
		return _instance.GetStream(name);
	}

	public static void SetStreamArrayIndex(string name, int index) {
		// GetStream already throws for unknown names, so the else branch handles only a found
		// stream of another type.
		if (GetStream(name) is AudioStreamArray audioStreamArray) {
			audioStreamArray.StreamIndex = index;
		} else {
			throw new InvalidOperationException("No StreamArray in Music Controller with name " + name);
		}
	}
}
