/*
 * Contract exposing a current rotation and a 3D translation, plus Dispose to release the detector.
 */
using Microsoft.Xna.Framework;

namespace EMMA.CameraScreen {
    interface IMovementDetector {
        float Rotation { get; }
        Vector3 Translation { get; }
        void Dispose();
    }
}
