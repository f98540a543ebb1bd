using Godot;
using System;

[GlobalClass, Icon("res://EditorIcons/AudioStreamPolyphonic.svg")]
public partial class AudioStreamArray : AudioStream
{
	[Export] public Godot.Collections.Array<AudioStream> _audioStreams;
	[Export] public int StartIndex;
	public int StreamIndex { get; set; }
	[Export] public bool IncrementOnPlay;

	public void ResetIndex()
	{
		StreamIndex = StartIndex;
	}

	public void MoveNext()
	{
		// Stops at the last stream instead of wrapping.
		if (StreamIndex < _audioStreams.Count - 1)
		{
			StreamIndex++;
		}
	}

	public AudioStream GetCurrentStream()
	{
		if (_audioStreams.Count == 0)
		{
			return null;
		}
		return _audioStreams[StreamIndex];
	}

	public int Count()
	{
		return _audioStreams.Count;
	}

	public override void _SetupLocalToScene()
	{
		// Each scene-local copy starts from StartIndex.
		StreamIndex = StartIndex;
	}

	public override AudioStreamPlayback _InstantiatePlayback()
	{
		// The stream is read before MoveNext, so this play uses the current index and the next
		// play uses the following one.
		var stream = GetCurrentStream();

		if (IncrementOnPlay)
		{
			MoveNext();
		}

		// Returns null when the list is empty.
		return stream?.InstantiatePlayback();
	}
}
