using System.Collections.Generic;
using Cavern.Channels;

namespace PelroTix
{
    /// <summary>
    /// Converts the channel mask of the custom layout screen to channels.
    /// </summary>
    public static class CustomLayoutElementExtensions
    {
        /// <summary>
        /// Gets the channels of a custom layout mask in measurement order.
        /// </summary>
        /// <param name="mask">1 centre, 2 fronts, 4 wides, 8 sides, 16 rears, 32/64/128 top fronts/sides/rears,
        /// 256 LFE, 512 centre height, 1024 God's voice.</param>
        public static ReferenceChannel[] UnpackReferenceChannels(int mask)
        {
            var channels = new List<ReferenceChannel>();
            void Add(int bit, params ReferenceChannel[] group)
            {
                if ((mask & bit) != 0)
                    channels.AddRange(group);
            }
            Add(2, ReferenceChannel.FrontLeft, ReferenceChannel.FrontRight);
            Add(1, ReferenceChannel.FrontCenter);
            Add(256, ReferenceChannel.ScreenLFE);
            Add(8, ReferenceChannel.SideLeft, ReferenceChannel.SideRight);
            Add(16, ReferenceChannel.RearLeft, ReferenceChannel.RearRight);
            Add(4, ReferenceChannel.WideLeft, ReferenceChannel.WideRight);
            Add(32, ReferenceChannel.TopFrontLeft, ReferenceChannel.TopFrontRight);
            Add(512, ReferenceChannel.TopFrontCenter);
            Add(64, ReferenceChannel.TopSideLeft, ReferenceChannel.TopSideRight);
            Add(128, ReferenceChannel.TopRearLeft, ReferenceChannel.TopRearRight);
            Add(1024, ReferenceChannel.GodsVoice);
            return channels.ToArray();
        }
    }
}
