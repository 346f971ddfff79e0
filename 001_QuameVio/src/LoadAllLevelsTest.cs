/*
 * Runs a load-and-test pass over stored levels. When InputHelper.Ctrl and InputHelper.Shift are
 * true and keypad multiply is pressed, a coroutine takes each file with the loader's extension
 * from the level-data folder. It loads the file into the scene's LevelEditor, calls Test and
 * waits. It then reloads the LevelEditor scene before moving to the next file.
 */
using System;
using System.Collections;
using System.IO;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using LevelLoader = QuameVio.BubbleShooter.LevelLoader;
using UnityEngine;
using Object = UnityEngine.Object;

public class LoadAllLevelsTest : MonoBehaviour
{
    private void Awake()
    {
        // Keeps this object alive across the LevelEditor scene reloads, since Unity stops a
        // coroutine when its GameObject is destroyed.
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        
        bool loadAllAndTest = InputHelper.Ctrl && InputHelper.Shift
                    && Input.GetKeyDown(KeyCode.KeypadMultiply);
        if (loadAllAndTest)
        {
            StartCoroutine(LoadAllLevelsTestRoutine());
            return;
        }
    }

    IEnumerator LoadAllLevelsTestRoutine()
    {
        // LevelLoader takes DataPath from its first implementation, the FlatBuffers loader, so
        // only that folder is scanned, and GetFiles lists just its top level.
        var pathToLevelDataFolder = Application.dataPath + LevelLoader.Instance.DataPath;

        var filePaths = Directory.GetFiles(pathToLevelDataFolder);

        foreach (var filePath in filePaths)
        {
            if (!filePath.EndsWith(LevelLoader.Instance.FileExtension))
                continue;

            LogIt.Garth(this, "Loading " + filePath);
            // A LevelEditor must be in the scene, found again after each reload; otherwise Load
            // throws.
            var levelEditor = Object.FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>();
            levelEditor.Load(filePath);

            // Each yield return null waits one frame, giving the load five frames before Test is
            // called.
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            LogIt.Garth(this, "Testing.");
            levelEditor.Test();

            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return new WaitForSeconds(5.0f);


            LogIt.Garth(this, "Returning to LevelEditor.");
            LoadingScreen.LoadLevel(Scenes.LevelEditor.Name);

            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            yield return new WaitForSeconds(5.0f);
        }
    }

}
