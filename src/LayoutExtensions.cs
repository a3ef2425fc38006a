using System.Linq;
using Cavern.Channels;
using PelroTix;
using PelroTix.Language;
using PelroTix.Models;
using UnityEngine;
using static LorbeRen.Unity.Tracer;

/// <summary>
/// Finds layouts by their saved names.
/// </summary>
internal static class LayoutExtensions
{
    /// <summary>
    /// Get a layout by its name, or the default layout if no layout has that name.
    /// </summary>
    public static Layout GetLayoutByName(this string name)
    {
        using (new Function(name))
        {
            // "custom" and "128ch" are not in Layout.Layouts, so both are rebuilt from saved
            // preferences on every call.
            if (name.Equals("custom"))
            {
                return new Layout(Locale.Active.Custom, CustomLayoutElementExtensions.UnpackReferenceChannels(PlayerPrefs.GetInt("custom", 2)));
            }
            if (name.Equals("128ch"))
            {
                // The count comes from the "128ch" preference, which is 0 when unset, giving a
                // layout with no channels; all channels are Unknown.
                return new Layout(Locale.Active.MassivelyMultichannel,
                    Enumerable.Range(0, PlayerPrefs.GetInt("128ch")).Select(x => ReferenceChannel.Unknown).ToArray());
            }

            // Returns the first layout whose name matches exactly; names are compared with case.
            for (int i = 0; i < Layout.Layouts.Length; ++i)
            {
                if (Layout.Layouts[i].Name.Equals(name))
                {
                    return Layout.Layouts[i];
                }
            }
            // An unknown name falls back to the default layout rather than failing.
            return Layout.DefaultLayout;
        }
    }
}
