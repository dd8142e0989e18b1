// Stands in for the Everyplay replay SDK's static class Everyplay, only the members the game calls.
// Nothing is captured: recording is supported and ready. The recording state is kept (IsRecording()/
// IsPaused()), and metadata (last value per key); what a device would show, the sharing modal and the
// playback of the last recording, is printed as one line with the metadata and counted.
// A paused recording is not "recording": IsRecording() is false and IsPaused() true until resumed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Everyplay
{
	static bool recording;
	static bool paused;

	public static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();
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

	// Nothing is drawn into the thumbnail: the texture and its size are not kept.
	public static void SetThumbnailTargetTexture(Texture2D texture)
	{
	}

	public static void SetThumbnailTargetTextureWidth(int width)
	{
	}

	public static void SetThumbnailTargetTextureHeight(int height)
	{
	}

	public static void ShowSharingModal()
	{
		sharingModalShownCount++;
		Debug.Log("Everyplay: sharing modal shown (" + Metadata() + ")");
	}

	public static void PlayLastRecording()
	{
		playLastRecordingCount++;
		Debug.Log("Everyplay: playing the last recording (" + Metadata() + ")");
	}

	static string Metadata()
	{
		return string.Join(", ", metadata.Select(m => m.Key + " " + m.Value));
	}
}
