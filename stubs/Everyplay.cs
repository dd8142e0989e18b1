// Stands in for the Everyplay replay SDK's static class Everyplay, only the members the game calls.
// Nothing is captured: recording is supported and ready, and the state the game drives is kept in
// public static members tests read: IsRecording()/IsPaused(), recordingCount (recordings stopped),
// metadata (last value per key), thumbnailTargetTexture and its target width/height,
// sharingModalShownCount, playLastRecordingCount.
// A paused recording is not "recording": IsRecording() is false and IsPaused() true until resumed.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
	static bool recording;
	static bool paused;

	public static int recordingCount { get; private set; }
	public static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();
	public static Texture2D thumbnailTargetTexture { get; private set; }
	public static int thumbnailTargetTextureWidth { get; private set; }
	public static int thumbnailTargetTextureHeight { get; private set; }
	public static int sharingModalShownCount { get; private set; }
	public static int playLastRecordingCount { get; private set; }

	public static bool IsRecordingSupported()
	{
		return true;
	}

	public static bool IsReadyForRecording()
	{
		return true;
	}

	public static bool IsRecording()
	{
		return recording && !paused;
	}

	public static bool IsPaused()
	{
		return recording && paused;
	}

	public static void StartRecording()
	{
		if (recording)
			return;
		recording = true;
		paused = false;
	}

	public static void StopRecording()
	{
		if (!recording)
			return;
		recording = false;
		paused = false;
		recordingCount++;
	}

	public static void PauseRecording()
	{
		if (recording)
			paused = true;
	}

	public static void ResumeRecording()
	{
		if (recording)
			paused = false;
	}

	public static void SetMetadata(string key, object val)
	{
		metadata[key] = val;
	}

	public static void SetThumbnailTargetTexture(Texture2D texture)
	{
		thumbnailTargetTexture = texture;
	}

	public static void SetThumbnailTargetTextureWidth(int width)
	{
		thumbnailTargetTextureWidth = width;
	}

	public static void SetThumbnailTargetTextureHeight(int height)
	{
		thumbnailTargetTextureHeight = height;
	}

	public static void ShowSharingModal()
	{
		sharingModalShownCount++;
	}

	public static void PlayLastRecording()
	{
		playLastRecordingCount++;
	}
}
