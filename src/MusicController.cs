/*
 * Sets up and plays named sounds and music on Godot audio players. On ready it registers itself
 * with MusicManager and creates one AudioStreamPlayer child for each exported SoundResource, keyed
 * by that resource. PlayMusic tracks a single current music resource, stops the previous player
 * and starts the new one through PlaySound. PlayWithFadeOut tweens the current player down and can
 * chain into the next track. PlaySound plays now or after a delay, and skips playback when the
 * same resource played within its repetition window.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class MusicController : Node
{
	public SoundResource CurrentMusic;
	[Export] public SoundResource[] Sounds;

	private Dictionary<string, SoundResource> _sounds = new();
	private Dictionary<SoundResource, AudioStreamPlayer> _soundPlayers = new();
	private Dictionary<SoundResource, ulong> _repetitionData = new();

	public override void _Ready()
	{
		// Registration comes first so MusicManager forwards to this node; a controller that
		// becomes ready later replaces it.
		MusicManager.SetController(this);
		foreach (var sd in Sounds)
		{
			// Dictionary.Add throws on a repeated Name, so each exported resource needs a distinct
			// Name.
			_sounds.Add(sd.Name, sd);

			var soundPlayer = new AudioStreamPlayer();
			AddChild(soundPlayer);
			soundPlayer.Name = sd.Name + "_AudioStreamPlayer";
			soundPlayer.Stream = sd.Stream;
			soundPlayer.MaxPolyphony = sd.MaxPolyphony;
			soundPlayer.VolumeDb = sd.VolumeDB;
			soundPlayer.MixTarget = sd.MixTarget;
			soundPlayer.PitchScale = sd.PitchScale;
			soundPlayer.Bus = sd.Bus;

			_soundPlayers.Add(sd, soundPlayer);
		}

	}

	public override void _Notification(int what)
	{
	}

	public void StopMusic()
	{
		if (CurrentMusic != null)
		{
			_soundPlayers[CurrentMusic]?.Stop();
			CurrentMusic = null;
		}
	}

	public void PlayWithFadeOut(float duration, string nextMusic = null)
	{
		if (CurrentMusic != null)
		{
			var tween = CreateTween();

			var currentPlayer = _soundPlayers[CurrentMusic];
			var fadingMusic = CurrentMusic;
			var originalDB = _soundPlayers[CurrentMusic].VolumeDb;
			// The volume falls to -30 dB over the given duration; on Finished the player is
			// stopped and its configured volume restored, so the next play starts at the normal
			// level.
			tween.TweenProperty(currentPlayer, "volume_db", -30, duration);
			tween.Finished += () =>
							{
								currentPlayer.Stop();
								currentPlayer.VolumeDb = originalDB;
								// CurrentMusic is cleared only if it still points at the faded
								// track; if PlayMusic("B") ran during the fade, B stays current.
								if (CurrentMusic == fadingMusic)
								{
									CurrentMusic = null;
								}
								if (nextMusic != null)
								{
									PlayMusic(nextMusic);
								}
							};
		}
		else if (nextMusic != null)
		{
			PlayMusic(nextMusic);
		}
	}

	public void PlayMusic(string name)
	{
		if (!_sounds.TryGetValue(name, out var resource))
		{
			GD.PrintErr("No sound resource found for " + name);
			return;
		}

		AudioStreamPlayer currentPlayer = null;
		if (CurrentMusic is not null)
		{
			// Names are compared, so asking for the music already playing returns early and does
			// not restart it.
			if (resource.Name == CurrentMusic.Name)
			{
				return;
			}
			_soundPlayers.TryGetValue(CurrentMusic, out currentPlayer);
		}

		var musicPlayer = _soundPlayers[resource];
		currentPlayer?.Stop();

		currentPlayer = musicPlayer;
		CurrentMusic = resource;

		PlaySound(name);
	}

	public void PlaySound(string name)
	{
		if (_sounds.TryGetValue(name, out var sound))
		{
			if (_soundPlayers.TryGetValue(sound, out var soundPlayer))
			{
				// Zero delay plays on the spot; any other value defers playback to a coroutine.
				if (sound.DelayInMilliseconds == 0)
				{
					if (IsRepeatingTooFast(sound)) {
						return;
					}
						
					RecordRepetition(sound);
					soundPlayer.Play();
				}
				else
				{
					// Example: a request at tick 5000 with a 250 ms delay yields every step until
					// tick 5250, then plays.
					var playBeginTime = Time.GetTicksMsec() + sound.DelayInMilliseconds;
					CoroutineRunner.Run(CoRun());
					System.Collections.IEnumerator CoRun()
					{
						while (Time.GetTicksMsec() < playBeginTime) {
							yield return null;
						}

						// The repetition check runs when the sound actually starts, not when it
						// was requested.
						if (IsRepeatingTooFast(sound)) {
							yield break;
						}
						
						RecordRepetition(sound);
						soundPlayer.Play();
					}
				}				
			}
			else
			{
				GD.PrintErr("No sound player found for " + name);
			}
		}
		else
		{
			GD.PrintErr("No sound found with name " + name);
		}
	}

	bool IsRepeatingTooFast(SoundResource sound)
	{
		// Example: a play recorded at tick 1000 with a 200 ms window rejects every request before
		// tick 1200.
		if (_repetitionData.TryGetValue(sound, out var timeRecorded) && timeRecorded + sound.RepetitionAvoidanceTimeInMilliseconds > Time.GetTicksMsec()) {
			return true;
		}
		return false;
	}

	void RecordRepetition(SoundResource sound)
	{
		// A zero window stores nothing, so IsRepeatingTooFast finds no entry and never blocks that
		// sound.
		if (sound.RepetitionAvoidanceTimeInMilliseconds > 0) {
			_repetitionData[sound] = Time.GetTicksMsec();
		}
	}

	public AudioStream GetStream(string name)
	{
		if (_sounds.TryGetValue(name, out var soundData))
		{
			return soundData.Stream;
		}
		// Unknown names throw here instead of returning null.
		throw new InvalidOperationException("No sound found with name " + name);
	}
}
