// Stand-in for the Unity engine: a video player whose time runs while it plays (no picture or sound), and clips
// that only have a name and a length.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        /// <summary>Not in Unity (clips are imported assets): how the host makes one.</summary>
        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        public double length { get; }
    }

    /// <summary>Play prepares the clip and runs <see cref="time"/> on with the frames; at the end it stops playing.</summary>
    public class VideoPlayer : Behaviour
    {
        VideoClip videoClip;
        double position;

        public VideoSource source { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public double length => videoClip ? videoClip.length : 0;

        /// <summary>Changing the clip stops and unprepares the player.</summary>
        public VideoClip clip
        {
            get => videoClip;
            set
            {
                videoClip = value;
                isPlaying = isPrepared = false;
                position = 0;
            }
        }

        public double time
        {
            get => position;
            set => position = Math.Clamp(value, 0, length);
        }

        public void Play()
        {
            if (!videoClip) return;
            if (position >= length) position = 0;
            isPrepared = isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        /// <summary>Stops, rewinds and releases the prepared clip.</summary>
        public void Stop()
        {
            isPlaying = isPrepared = false;
            position = 0;
        }

        void Update()
        {
            if (!isPlaying) return;
            position = Math.Min(position + Time.deltaTime, length);
            if (position >= length) isPlaying = false;
        }
    }
}
