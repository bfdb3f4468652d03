/*
 * Supplies and stores a preview sprite for each level. A cleared level shows the player's own PNG
 * from persistent data if the file exists; otherwise the bundled sprite under
 * Resources/Screenshots is used. Saving runs only during gameplay: it renders the main camera into
 * an off-screen texture over several frames, crops the image, writes "<level>.png" and emits the
 * texture.
 */
using System;
using System.IO;
using _DrawDotGame.Scripts.LevelEditor;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Manager
{
    public static class ScreenshotManager
    {
        public static IObservable<Sprite> LoadScreenshotAsObservable(int levelNumber)
        {
            return LevelManager.IsLevelCleared(levelNumber)
                   ? LoadPlayerGameScreenshotAsObservable(levelNumber)
                   : LoadDefaultGameScreenshotAsObservable(levelNumber);
        }

        private static IObservable<Sprite> LoadPlayerGameScreenshotAsObservable(int levelNumber)
        {
            string screenshotFilePath =
                Path.Combine(Application.persistentDataPath, string.Format("{0}.png", levelNumber));

            if (!File.Exists(screenshotFilePath))
            {
                return LoadDefaultGameScreenshotAsObservable(levelNumber);
            }

            // Reads the file synchronously and returns an observable that has already completed.
            // `LoadImage` resizes the 2x2 placeholder texture to the PNG's dimensions.
            byte[] reopenBytes = File.ReadAllBytes(screenshotFilePath);
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.LoadImage(reopenBytes);

            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                Vector2.zero);

            return Observable.Return(sprite);
        }

        private static IObservable<Sprite> LoadDefaultGameScreenshotAsObservable(int levelNumber)
        {
            // Emits one sprite when the async load finishes. The value is null if no sprite exists
            // at that path.
            return Resources.LoadAsync<Sprite>(string.Format("Screenshots/{0}", levelNumber))
                .AsAsyncOperationObservable()
                .Where(request => request.isDone)
                .Select(req => req.asset as Sprite);
        }

        public static IObservable<Texture2D> SaveScreenshotAsObservable(int levelNumber, bool isGamePlay)
        {
            if (isGamePlay)
            {
                return SaveGameScreenshotAsObservable(levelNumber);
            }

            // Outside gameplay nothing is captured, and the sequence completes without emitting a
            // value.
            return Observable.Empty<Texture2D>();
        }

        private static IObservable<Texture2D> SaveGameScreenshotAsObservable(int levelNumber)
        {
            return Observable.Create<Texture2D>(observer =>
            {
                var height = 1136;
                // The height is fixed and the width follows the screen's aspect ratio. For
                // example, a 1080x1920 screen gives 1136 * 1080 / 1920 = 639 pixels.
                var width = height * UnityEngine.Screen.width / UnityEngine.Screen.height;

                RenderTexture rt = new RenderTexture(width, height, LevelManager.BitType, RenderTextureFormat.ARGB32);

                // Frame order matters: render into `rt` at end of frame, detach the camera on the
                // next frame, wait one more frame, and then read back when the chain completes.
                return Observable.Concat(
                    Observable.NextFrame(FrameCountType.EndOfFrame)
                        .Do(_ =>
                        {
                            UnityEngine.Camera.main.targetTexture = rt;
                            Camera.main.Render();
                        }),
                    Observable.NextFrame()
                        .Do(_ => { UnityEngine.Camera.main.targetTexture = null; })
                )
                    .Concat(Observable.NextFrame())
                    .DoOnCompleted(() =>
                    {
                        RenderTexture.active = rt;
                        Texture2D image = new Texture2D(width, height - 250, TextureFormat.ARGB32, false);
                        // Reads a band 250 pixels shorter than the capture, starting at y = 100.
                        // At height 1136 this yields 886 rows.
                        image.ReadPixels(new Rect(0, 100, width, height - 250), 0, 0);
                        image.Apply();
                        RenderTexture.active = null;
                        UnityEngine.Object.Destroy(rt);

                        byte[] bytes = image.EncodeToPNG();
                        string screenshotFilePath =
                            Path.Combine(Application.persistentDataPath,
                                string.Format("{0}.png", levelNumber));
                        File.WriteAllBytes(screenshotFilePath, bytes);

                        // The caller receives the texture only after the PNG is written. The saved
                        // file is what later loads show for cleared levels.
                        observer.OnNext(image);
                        observer.OnCompleted();
                    })
                    .SubscribeOnMainThread().Subscribe();
            }).SubscribeOnMainThread();
        }
    }
}
