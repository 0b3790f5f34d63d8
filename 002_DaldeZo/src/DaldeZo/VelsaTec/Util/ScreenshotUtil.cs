/*
 * Captures the screen to a PNG named by timestamp and hands it to the Android plugin to save to
 * the media store. SaveScreenshotToAlbum is a coroutine and must be started by a MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DaldeZo.VelsaTec.Plugins;
using UnityEngine;

namespace DaldeZo.VelsaTec.Util
{
    public class ScreenshotUtil
    {
        public static void SaveImageToAlbum(string filePath)
        {
            AndroidPlugin.SaveImageToMediaStore(filePath);
        }

        public static IEnumerator SaveScreenshotToAlbum()
        {
            yield return new WaitForSeconds(0.1f);
            var fileTime = DateTime.Now.ToFileTime().ToString();
            var pngName = fileTime + ".png";
            var filePath = Application.persistentDataPath + "/" + fileTime + ".png";

            ScreenCapture.CaptureScreenshot(pngName);
            yield return new WaitForSeconds(0.5f);
            // If the file has not appeared by the end of the 0.5 s wait, nothing is saved and no
            // error is raised.
            if (File.Exists(filePath))
            {
                SaveImageToAlbum(filePath);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

}
