/*
 * Editor-creatable resource holding the settings MusicController copies onto each
 * AudioStreamPlayer, plus delay and repetition timing. Bus appears as a dropdown of the four
 * BusName constants and defaults to UI.
 */
using Godot;
using System;

[Tool]
[GlobalClass]
public partial class SoundResource : Resource
{
	[Export] public string Name;
	[Export] public AudioStream Stream;
	/// <summary>
	/// Zero turns off repetition suppression because no play time gets recorded.
	/// </summary>
	[Export] public ulong RepetitionAvoidanceTimeInMilliseconds;
	[Export] public float VolumeDB;
	[Export] public float PitchScale = 1f;
	[Export] public AudioStreamPlayer.MixTargetEnum MixTarget;
	[Export] public int MaxPolyphony = 1;
	/// <summary>
	/// Zero plays immediately; any other value waits this many milliseconds first.
	/// </summary>
	[Export] public ulong DelayInMilliseconds;
	[Export(PropertyHint.Enum, BusName.UI + "," 
		+ BusName.SoundEffects + "," 
		+ BusName.Speech + "," 
		+ BusName.Music
		)] public string Bus = BusName.UI;

	public static class BusName
	{
		public const string UI = "UI";
		public const string SoundEffects = "Sound Effects";
		public const string Speech = "Speech";
		public const string Music = "Music";
	}
}
