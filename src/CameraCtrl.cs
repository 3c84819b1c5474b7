using UnityEngine;

/// <summary>
/// Pans and zooms an orthographic camera around its scene position and size. The zoom level runs
/// from 0 (widest) to 1 (closest); at DefaultZoom, where the game resets it, the camera has its
/// scene size. The view is kept inside the widest view.
/// </summary>
public class CameraCtrl
{
    private const float DefaultZoom = 0.3f;

    private Camera mCamera;
    private Vector3 mBasePosition;
    private float mBaseSize;
    private Vector2 mOffset;
    private float mZoom = DefaultZoom;

    public CameraCtrl(Camera camera)
    {
        mCamera = camera;
        mBasePosition = camera.transform.position;
        mBaseSize = camera.orthographicSize;
    }

    /// <summary>
    /// Applies zoom and pan to the camera, with the pan clamped so the view stays inside the
    /// widest view.
    /// </summary>
    public void update(float dt)
    {
        float size = mBaseSize * (1f + (DefaultZoom - mZoom));
        float slack = mBaseSize * (1f + DefaultZoom) - size;
        float aspect = mCamera.aspect;
        mOffset = new Vector2(Mathf.Clamp(mOffset.x, -slack * aspect, slack * aspect), Mathf.Clamp(mOffset.y, -slack, slack));
        mCamera.orthographicSize = size;
        mCamera.transform.position = mBasePosition + new Vector3(mOffset.x, mOffset.y, 0);
    }

    // Pans by world units.
    public void translate(float dx, float dy)
    {
        mOffset += new Vector2(dx, dy);
    }

    // Changes the zoom level by a relative amount; positive zooms in.
    public void zoom(float relativeDelta)
    {
        zoomTo(mZoom + relativeDelta);
    }

    public void zoomTo(float level)
    {
        mZoom = Mathf.Clamp01(level);
    }

    /// <summary>
    /// 0 for a 4:3 camera, 1 for 16:9, in between for the shapes between.
    /// </summary>
    public static float getAspectDelta(Camera camera)
    {
        return Mathf.Clamp01((camera.aspect - 4f / 3f) / (16f / 9f - 4f / 3f));
    }

    public Camera Camera { get { return mCamera; } }
}
