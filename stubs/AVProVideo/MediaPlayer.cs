// Stand-in for AVProVideo's MediaPlayer (a video player is not rebuilt): nothing is decoded or drawn.
// It keeps the clock of the open file: play, pause, seek, rate and looping; the duration is read from the file with TagLibSharp.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
	public enum ErrorCode { None }

	public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
	{
		public enum EventType { ReadyToPlay }
	}

	public interface IMediaControl
	{
		float GetCurrentTimeMs();
		void Seek(float timeMs);
		void SetPlaybackRate(float rate);
		void SetLooping(bool looping);
		bool IsPlaying();
	}

	public interface IMediaInfo
	{
		float GetDurationMs();
	}

	public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
	{
		public enum FileLocation { AbsolutePathOrURL }

		public MediaPlayerEvent Events = new MediaPlayerEvent();
		public IMediaControl Control { get { return this; } }
		public IMediaInfo Info { get { return this; } }

		float durationMs, timeMs, rate = 1f;
		bool playing, looping, opened, readyPending;

		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
		{
			timeMs = 0;
			durationMs = 0;
			try
			{
				using (var file = TagLib.File.Create(path)) durationMs = (float)file.Properties.Duration.TotalMilliseconds;
			}
			catch (Exception e)
			{
				Debug.LogWarning("MediaPlayer: no duration for " + path + ": " + e.Message);
			}
			opened = readyPending = true;
			playing = autoPlay;
			return true;
		}

		public void Play() { playing = opened; }
		public void Pause() { playing = false; }

		public void Stop() { playing = false; }

		public void Rewind(bool pause)
		{
			timeMs = 0;
			if (pause) playing = false;
		}

		public float GetCurrentTimeMs() { return timeMs; }
		public void Seek(float ms) { timeMs = Math.Max(0, Math.Min(ms, durationMs)); }
		public void SetPlaybackRate(float r) { rate = r; }
		public void SetLooping(bool l) { looping = l; }
		public bool IsPlaying() { return playing; }
		public float GetDurationMs() { return durationMs; }

		/// <summary>
		/// ReadyToPlay is raised on the first Update after any open, even when no duration could be
		/// read, and no other event is ever raised, whereas AVProVideo also sends events such as
		/// Started, FinishedPlaying and Error.
		/// </summary>
		void Update()
		{
			if (readyPending)
			{
				readyPending = false;
				Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
			}
			if (!playing) return;
			timeMs += Time.deltaTime * 1000f * rate;
			if (timeMs < durationMs) return;
			if (looping && durationMs > 0) timeMs %= durationMs;
			else
			{
				timeMs = durationMs;
				playing = false;
			}
		}
	}
}
