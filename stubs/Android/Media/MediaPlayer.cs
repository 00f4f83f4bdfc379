// Stand-in for Android.Media.MediaPlayer (Mono.Android), only the members the game calls. It sends
// no sound anywhere: it reads the MP3 it is given with NLayer to know its real duration, and keeps a
// playback position that advances with real time while started, loops when Looping, and honours
// Pause, Start, SeekTo, Stop and SetVolume as Android's player does.
using System;
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
	public class MediaPlayer : IDisposable
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		int duration;
		long position;
		long startedAt = -1; // clock time of the last Start, -1 while not playing
		float leftVolume = 1, rightVolume = 1;

		public bool Looping { get; set; }

		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
		{
			var data = new byte[length];
			using (var file = File.OpenRead(fd.Path))
			{
				file.Position = offset;
				file.ReadExactly(data);
			}
			using (var mp3 = new NLayer.MpegFile(new MemoryStream(data)))
				duration = (int)mp3.Duration.TotalMilliseconds;
		}

		public void Prepare() { }

		public int Duration { get { return duration; } }

		public int CurrentPosition { get { settle(); return (int)current(); } }

		public bool IsPlaying { get { settle(); return startedAt >= 0; } }

		public void Start()
		{
			settle();
			if (startedAt >= 0)
				return;
			// A track that played to its end starts again from the beginning.
			if (position >= duration)
				position = 0;
			startedAt = clock.ElapsedMilliseconds;
		}

		public void Pause()
		{
			position = current();
			startedAt = -1;
		}

		public void Stop()
		{
			Pause();
		}

		public void SeekTo(int msec)
		{
			position = Math.Clamp(msec, 0, duration);
			if (startedAt >= 0)
				startedAt = clock.ElapsedMilliseconds;
		}

		public void SetVolume(float left, float right)
		{
			leftVolume = left;
			rightVolume = right;
		}

		public void Release() { Stop(); }

		public void Dispose() { }

		long current()
		{
			if (startedAt < 0)
				return position;
			long p = position + clock.ElapsedMilliseconds - startedAt;
			return Looping && duration > 0 ? p % duration : Math.Min(p, duration);
		}

		// A player that is not looping completes at the end of its track.
		void settle()
		{
			if (startedAt >= 0 && !Looping && current() >= duration)
			{
				position = duration;
				startedAt = -1;
			}
		}
	}
}
