/*
 * Renders a camera into a RenderTexture it creates and shows that texture on a list of RawImages.
 * Init builds the texture once and disables the camera. StartRender rebuilds the texture if the
 * requested resolution changed, enables the camera, points it at the texture and assigns the
 * texture to every image. StopRender detaches and disables the camera. With startStopOnEnable set,
 * enabling and disabling the object drives these calls once Start has run.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Renders camera to UI image
/// </summary>
public class RenderToTextureScript : MonoBehaviour {
    /// <summary>
    /// The default is 512 by 512 with antialiasing 1; StartRender(width, height, antiAliasing)
    /// overwrites it.
    /// </summary>
    [SerializeField] private ResolutionStruct renderResolution =
        new ResolutionStruct(512, 512);

    [SerializeField] private bool startStopOnEnable;
    [SerializeField] private Camera previewCamera;
    [SerializeField] private List<RawImage> previewTexture;

    /// <summary>
    /// Stays false until Start has run, so the first OnEnable, which Unity calls before Start,
    /// starts no rendering.
    /// </summary>
    private bool isStartDone;
    private bool isReady; //The resources are ready


    public bool isRendering { get; private set; }

    private RenderTexture previewRender;

    private void Start() {
        Init();
        isStartDone = true;
    }

    private void Init() {
        // Makes sure the texture is created and the camera set up only once, whichever of Start
        // and StartRender comes first.
        if (isReady) {
            return;
        }

        ///Создаем рендер-текстуру
        ///
        previewRender = new RenderTexture(renderResolution.width, renderResolution.height,
                                          16);
        previewRender.antiAliasing = renderResolution.antiAliasing;
        previewRender.autoGenerateMips = false;
        previewRender.MarkRestoreExpected();

        if (previewCamera.clearFlags == CameraClearFlags.Nothing ||
            previewCamera.clearFlags == CameraClearFlags.Depth) {
            ///Т.к. у камеры задний фон не очищен, то история будет отображаться
            ///Поэтому мы сами очищаем задний фон
            previewCamera.clearFlags = CameraClearFlags.SolidColor;
            Color col = Color.white;
            col.a = 0f;
            previewCamera.backgroundColor = col;
        }

        // The camera stays off until StartRender, so it draws nothing while idle.
        previewCamera.enabled = false;

        isReady = true;
    }

    private void OnEnable() {
        if (isStartDone && startStopOnEnable) {
            StartRender();
        }
    }

    private void OnDisable() {
        if (isStartDone && startStopOnEnable) {
            StopRender();
        }
    }

    private void OnDestroy() {
        if (previewRender != null) {
            Destroy(previewRender);
        }
    }

    /// <summary>
    /// Запуск отрисовки на экран
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="antiAliasing"></param>
    public void StartRender(int width, int height, int antiAliasing = 1) {
        renderResolution.width = width;
        renderResolution.height = height;
        renderResolution.antiAliasing = antiAliasing;
        StartRender();
    }

    /// <summary>
    /// Запуск отрисовки на экран
    /// </summary>
    public void StartRender() {
        if (isRendering) {
            return;
        }

        Init();

        isRendering = true;

        // Compares against the live texture. For example, a 512x512 texture with a request of
        // 1024x512 differs in width, so it is rebuilt at 1024x512.
        if (previewRender.width != renderResolution.width ||
            previewRender.height != renderResolution.height ||
            previewRender.antiAliasing != renderResolution.antiAliasing) {
            ///Пересоздаем текстуру
            // The old texture is destroyed first, so a resize leaves no texture behind.
            Destroy(previewRender);
            previewRender = new RenderTexture(renderResolution.width,
                                              renderResolution.height, 16);
            previewRender.antiAliasing = renderResolution.antiAliasing;
        }


        previewCamera.enabled = true;
        previewCamera.targetTexture = previewRender;

        // Renders one frame at once, so the images have content before the camera's next regular
        // render.
        previewCamera.Render();

        // The images read the texture through the camera's targetTexture, which now holds
        // previewRender.
        foreach (RawImage img in previewTexture) {
            img.enabled = true;
            img.texture = previewCamera.targetTexture;
        }
    }

    /// <summary>
    /// Остановка отрисовки на экран
    /// </summary>
    public void StopRender() {
        if (!isRendering) {
            return;
        }

        isRendering = false;
        // Unity's object check skips a destroyed camera. The RawImages stay enabled and keep the
        // texture they were given.
        if (previewCamera) {
            previewCamera.targetTexture = null;
            previewCamera.enabled = false;
        }
    }


    [System.Serializable]
    public struct ResolutionStruct {
        public int width;
        public int height;
        public int antiAliasing;


        /// <summary>
        /// Antialiasing defaults to 1, which means no multisampling.
        /// </summary>
        public ResolutionStruct(int _width, int _height) {
            width = _width;
            height = _height;
            antiAliasing = 1;
        }

        public ResolutionStruct(int _width, int _height, int _antiAliasing) {
            width = _width;
            height = _height;
            antiAliasing = _antiAliasing;
        }
    }
}
