/*
 * Builds a PNG path under the app's persistent data folder, named with the tag and the local time
 * to the second, and asks Unity to capture the screen to it. The path is logged and returned, or
 * null after a warning if anything throws.
 */
using System;
using System.IO;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Takes timestamped PNG screenshots from the device into the persistent data dir.</summary>
    public static class Screenshot
    {
        public static string DirectoryPath
        {
            get
            {
                // CreateDirectory has no effect when the folder already exists, so each read makes
                // sure the folder is there.
                string dir = Path.Combine(Application.persistentDataPath, "Screenshots");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Capture(string tag)
        {
            try
            {
                string name = $"shapeforge_{tag}_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                string path = Path.Combine(DirectoryPath, name);
                ScreenCapture.CaptureScreenshot(path);
                Debug.Log("[Screenshot] " + path);
                return path;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Screenshot] failed: " + e.Message);
                return null;
            }
        }
    }
}
