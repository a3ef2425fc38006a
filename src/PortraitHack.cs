/*
 * Keeps the window in a 9:16 portrait shape, sizing it once on first run and then correcting its
 * width every frame.
 */
using UnityEngine;

/// <summary>
/// Keeps the window in a 9:16 portrait shape.
/// </summary>
public class PortraitHack : MonoBehaviour
{
    private const string key = "s-01";

    private void Awake()
    {
        if (!PlayerPrefs.HasKey(key))
        {
            int height = Screen.currentResolution.height * 9 / 10;
            Screen.SetResolution(height * 9 / 16, height, false);
            PlayerPrefs.SetInt(key, 1);
        }
    }

    private void Update()
    {
        int expectedWidth = Screen.height * 9 / 16;
        int width = Screen.width;
        // Widths within 10 pixels are kept, so at a height of 1080 anything from 597 to 617
        // passes.
        if (width < expectedWidth - 10 || width > expectedWidth + 10)
        {
            Screen.SetResolution(expectedWidth, Screen.height, false);
        }
    }
}
