using UnityEngine;

/// <summary>
/// The jump camera: takes over from the main camera while the player's cycle is in the air and
/// follows it from behind and above. Its GameObject is inactive while not in use, so LateUpdate
/// runs only during a jump.
/// </summary>
[AddComponentMenu("Camera-Control/Smooth Jump Cam")]
public class SmoothJumpCam : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(SmoothJumpCam));

    public float distance = 12.0f;
    public float height = 6.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;

    private Transform target;
    private bool isJumping = false;

    /// <summary>
    /// Called when the player's cycle jumps. The jump camera starts where the main camera is, so
    /// the switch does not jump the view.
    /// </summary>
    public void Initialize(MoveCycleDigitally cycle)
    {
        log.DebugFormat("Following the jump of {0}", cycle.name);

        target = cycle.transform;
        isJumping = true;
        transform.position = LevelStatus.Instance.cameraMain.transform.position;
        transform.rotation = LevelStatus.Instance.cameraMain.transform.rotation;

        LevelStatus.Instance.CameraMainActivation(false);
        LevelStatus.Instance.CameraJumpActivation(true);
    }

    /// <summary>
    /// Called when the cycle lands: the main camera takes over again.
    /// </summary>
    public void Done()
    {
        log.Debug("Jump done");

        target = null;
        isJumping = false;
        LevelStatus.Instance.CameraJumpActivation(false);
        LevelStatus.Instance.CameraMainActivation(true);
    }

    void LateUpdate()
    {
        if (target == null)
        {
            // A cycle destroyed in the air never lands, so the main camera is given back here.
            if (isJumping)
            {
                Done();
            }
            return;
        }

        // As in SmoothFollowSide: damp the rotation around the y-axis and the height, and stay
        // distance meters behind the target.
        float currentRotationAngle = Mathf.LerpAngle(transform.eulerAngles.y, target.eulerAngles.y, rotationDamping * Time.deltaTime);
        float currentHeight = Mathf.Lerp(transform.position.y, target.position.y + height, heightDamping * Time.deltaTime);
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        Vector3 position = target.position - currentRotation * Vector3.forward * distance;
        position.y = currentHeight;
        transform.position = position;

        transform.LookAt(target);
    }
}
