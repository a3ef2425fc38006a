using PelroTix.Models;
using UnityEngine;

/// <summary>
/// This file is used by downloader and battle royale fork to change branch behavior.
/// </summary>
public class VariationPoints : MonoBehaviour
{
    public enum MainVersion
    {
        PelroTix,
        StereoOnly
    }

    public MainVersion version;

    /// <summary>
    /// In the StereoOnly version, replaces the layout list with a single two-channel stereo layout,
    /// which also becomes the default.
    /// </summary>
    private void Awake()
    {
        if (version == MainVersion.StereoOnly)
        {
            Layout.DefaultLayout = new Layout(PelroTix.Language.Locale.Active.Stereo, Cavern.Channels.ChannelPrototype.GetStandardMatrix(2));
            Layout.Layouts = new[] { Layout.DefaultLayout };
        }
    }
}
