// Replacement for the Cavern audio library: speaker channels and their standard orders.
namespace Cavern.Channels
{
    /// <summary>Speaker positions a measured channel can take.</summary>
    public enum ReferenceChannel
    {
        FrontLeft,
        FrontRight,
        FrontCenter,
        ScreenLFE,
        SideLeft,
        SideRight,
        RearLeft,
        RearRight,
        WideLeft,
        WideRight,
        TopFrontLeft,
        TopFrontRight,
        TopFrontCenter,
        TopSideLeft,
        TopSideRight,
        TopRearLeft,
        TopRearRight,
        GodsVoice,
        Unknown
    }

    /// <summary>Standard channel orders.</summary>
    public static class ChannelPrototype
    {
        const ReferenceChannel FL = ReferenceChannel.FrontLeft, FR = ReferenceChannel.FrontRight,
            C = ReferenceChannel.FrontCenter, LFE = ReferenceChannel.ScreenLFE,
            SL = ReferenceChannel.SideLeft, SR = ReferenceChannel.SideRight,
            RL = ReferenceChannel.RearLeft, RR = ReferenceChannel.RearRight,
            WL = ReferenceChannel.WideLeft, WR = ReferenceChannel.WideRight,
            TFL = ReferenceChannel.TopFrontLeft, TFR = ReferenceChannel.TopFrontRight,
            TSL = ReferenceChannel.TopSideLeft, TSR = ReferenceChannel.TopSideRight,
            TRL = ReferenceChannel.TopRearLeft, TRR = ReferenceChannel.TopRearRight;

        /// <summary>
        /// The common layouts by channel count (1.0, 2.0, 3.0, quadro, 5.0, 5.1, 7.0, 7.1, 7.1.2, 7.1.4, 9.1.4, 9.1.6).
        /// </summary>
        static readonly ReferenceChannel[][] known =
        {
            new ReferenceChannel[0],
            new[] { C },
            new[] { FL, FR },
            new[] { FL, FR, C },
            new[] { FL, FR, SL, SR },
            new[] { FL, FR, C, SL, SR },
            new[] { FL, FR, C, LFE, SL, SR },
            new[] { FL, FR, C, SL, SR, RL, RR },
            new[] { FL, FR, C, LFE, SL, SR, RL, RR },
            null,
            new[] { FL, FR, C, LFE, SL, SR, RL, RR, TFL, TFR },
            null,
            new[] { FL, FR, C, LFE, SL, SR, RL, RR, TFL, TFR, TRL, TRR },
            null,
            new[] { FL, FR, C, LFE, SL, SR, RL, RR, WL, WR, TFL, TFR, TRL, TRR },
            null,
            new[] { FL, FR, C, LFE, SL, SR, RL, RR, WL, WR, TFL, TFR, TSL, TSR, TRL, TRR },
        };

        /// <summary>
        /// The standard channel order for a channel count. Counts without a common layout take the first channels of
        /// the global order (FL, FR, C, LFE, SL, SR, RL, RR, WL, WR, TFL, TFR, TFC, TSL, TSR, TRL, TRR, God's voice);
        /// channels past those are <see cref="ReferenceChannel.Unknown"/>.
        /// </summary>
        public static ReferenceChannel[] GetStandardMatrix(int channels)
        {
            if (channels < 0)
                throw new System.ArgumentOutOfRangeException(nameof(channels));
            if (channels < known.Length && known[channels] != null)
                return (ReferenceChannel[])known[channels].Clone();
            var result = new ReferenceChannel[channels];
            for (int i = 0; i < channels; i++)
                result[i] = i < (int)ReferenceChannel.Unknown ? (ReferenceChannel)i : ReferenceChannel.Unknown;
            return result;
        }
    }
}
