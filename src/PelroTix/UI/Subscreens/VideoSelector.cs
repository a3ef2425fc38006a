namespace PelroTix.UI.Subscreens
{
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Video;
    using LorbeRen.Unity;

    /// <summary>
    /// Sets up a video selector.
    /// </summary>
    public class VideoSelector : MonoBehaviour
    {
        /// <summary>
        /// Options to distinguish the videos.
        /// </summary>
        public string[] names;

        /// <summary>
        /// Video clips to select from.
        /// </summary>
        public VideoClip[] clips;

        /// <summary>
        /// The target video player.
        /// </summary>
        public VideoPlayer player;

        /// <summary>
        /// Dropdown list that holds options.
        /// </summary>
        public Dropdown list;

        /// <summary>
        /// Create options.
        /// </summary>
        void Start()
        {
            using (new Tracer.Function())
            {
                // The options are appended to whatever the dropdown already holds. The names and
                // clips arrays must line up by index.
                list.options.AddRange(names.Select(x => new Dropdown.OptionData(x)));
                list.RefreshShownValue();
                // The first clip starts playing at startup, matching the dropdown's initial
                // selection.
                DropdownChanged(0);
            }
        }

        /// <summary>
        /// Swap video.
        /// </summary>
        /// <param name="value">Video selection index.</param>
        public void DropdownChanged(int value)
        {
            using (new Tracer.Function())
            {
                player.source = VideoSource.VideoClip;
                // Throws if the index is outside the clips array.
                player.clip = clips[value];
                player.Play();
            }
        }
    }
}
