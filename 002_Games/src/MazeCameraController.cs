/*
 * Computes the maze camera's view size, position and rotation from the cell count per side, with 3
 * cells as the base case.
 */
using UnityEngine;

public class MazeCameraController : MonoBehaviour
{
    const int initialFieldofView = 7;
    const int initMasu = 3;
    Vector3 cameraInitialPosition = new Vector3(25.4f, 23.9f, -25.8f);//マスが3マスの時の座標

    bool isChecker = false;

    //カメラの視野角の大きさ//幅(width)でそろえた
    public float GetCameraView(int masu)
    {
        float view;
        // Grows by 1.44 per cell beyond 3, with a floor of 11: masu 3 gives 7, which is raised to
        // 11, and masu 6 gives 11.32.
        view = initialFieldofView + ((masu - initMasu) * 1.44f);

        //幅を11にそろえるためにviewを調整
        if (view < 11)
        {
            view = 11;
        }

        return view;
    }

    //マスが変わった時のviewの変化を計算して戻す
    public float GetCameraView(int masu, float limitView, float downYPos)
    {
        float view;
        view = initialFieldofView + ((masu - initMasu) * 1.44f);

        if (view < limitView)
        {
            view = limitView;
        }

        // Only the first call shifts the stored base y, by (limitView - 11) * downYPos; later
        // GetCameraPos calls use the shifted value.
        if (!isChecker)
        {
            cameraInitialPosition.y = cameraInitialPosition.y + ((limitView - 11) * downYPos);
            isChecker = true;
        }

        return view;
    }

    //マスが変わった時のpositionの変化を計算して戻す
    public Vector3 GetCameraPos(int masu, Camera mazeCamera)
    {

        // Rises by 0.54 per cell beyond 3, so masu 5 from the unshifted base gives 23.9 + 1.08 =
        // 24.98.
        float positionY = cameraInitialPosition.y + ((masu - initMasu) * 0.54f);
        Vector3 returnPosition = new Vector3(cameraInitialPosition.x, positionY, cameraInitialPosition.z);

        return returnPosition;
    }

    public Vector3 GetCameraPos(int masu, Camera mazeCamera, float scale)
    {

        float positionY = cameraInitialPosition.y + ((masu - initMasu) * 0.54f);
        Vector3 returnPosition = new Vector3(cameraInitialPosition.x / scale, positionY / scale, cameraInitialPosition.z / scale);

        return returnPosition;
    }

    public Vector3 GetCameraRotation()
    {

        return new Vector3(40, -45, 0);
    }
}
