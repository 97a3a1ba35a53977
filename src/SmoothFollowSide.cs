using UnityEngine;


[AddComponentMenu("Camera-Control/Smooth Follow Side")]


public class SmoothFollowSide : MonoBehaviour
{
    public Transform target;
    public float distanceDamping = 2.0f;
    public float heightDamping = 2.0f;
    public float rotationFadeDamping = 3;
    public int headRotation = 70;

    // Explosion Camera
    public float explosionDistance = 30.0f;
    public float explosionHeight = 50.0f;
    public int explosionLeftRightRotation = 180;
    public float explosionRotationDamping = 1.0f;

    // Far Camera
    public float farDistance = 10.0f;
    public float farHeight = 5.0f;
    public int farLeftRightRotation = 15;
    public float farRotationDamping = 1.0f;

    // Near Camera
    public float nearDistance = 3.0f;
    public float nearHeight = 1.0f;
    public float nearLeftRightRotation = 10;
    public float nearRotationDamping = 5.0f;


    // Cockpit Camera
    public float cockpitDistance = 0.1f;
    public float cockpitHeight;
    public float cockpitLeftRightRotation;
    public float cockpitRotationDamping = 15.0f;

    private float distance = 0.0f;
    private float height = 0.0f;
    private float leftRightRotation = 15.0f;  // degrees
    private float rotationDamping = 3.0f;

    private float currentLeftRightRotation = 0.0f;
    private float currentDistance = 0.0f;
    private float rotationDirection = 0.0f;

    private Transform myTransform;

    public float CurrentLeftRightRotation 
    {
        get { return currentLeftRightRotation; }
    }
    
    void Awake()
    {
        myTransform = transform;
    }

    void LateUpdate()
    {
        // Early out if we don't have a target
        if (target == null) {
            // Returns before the stopwatch starts, so none is left open.
            LevelStatus.Instance.cameraMain.gameObject.active = false;
            LevelStatus.Instance.cameraOverview.gameObject.active = true;
            return;
        }
        
        // Start the observation of a method of script
        JCsProfilerMethod jcsMethod = JCsProfiler.Instance.StartCallStopWatch("SmoothFollowSide", gameObject.name, "LateUpdate");

        log.DebugFormat("START Updating {0}", gameObject.name);

        // Set the first distance, so we don't start zooming slooooowly
        if (distance == 0) {
            // distance is zero only before any scale has been chosen, so the first frame picks the
            // far view and copies it into currentDistance; otherwise the camera would zoom out
            // from the target. A scale whose distance is set to 0 would be replaced by the far
            // view every frame.
            FarCameraScale();
            currentDistance = distance;
        }

        // See if we're switching camera scale
        CheckCameraKeys();

        // See if we're turning around
        CheckTurnKeys();

        // Ease out the turning around
        currentLeftRightRotation = Mathf.Lerp(currentLeftRightRotation, rotationDirection * leftRightRotation, rotationFadeDamping * Time.deltaTime);

        // Calculate the current rotation angles
        float wantedRotationAngle = target.eulerAngles.y + currentLeftRightRotation;
        // While q or e is held, this replaces the turn offset instead of adding to it. On release,
        // the angle swings back at rotationDamping.
        wantedRotationAngle = CheckSideLookKeys(wantedRotationAngle);
        float wantedHeight = target.position.y + height;
        float currentRotationAngle = myTransform.eulerAngles.y;
        float currentHeight = myTransform.position.y;

        // Damp the distance
        currentDistance = Mathf.Lerp(currentDistance, distance, distanceDamping * Time.deltaTime);

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        myTransform.position = target.position;
        // Yaw 0 and distance 10 put the camera at target − (0, 0, 10).
        myTransform.position -= currentRotation * Vector3.forward * currentDistance;

        // Set the height of the camera
        Vector3 tempPos = myTransform.position;
        // The offset above has no y part, so the damped height is applied separately here.
        tempPos.y = currentHeight;
        myTransform.position = tempPos;

        // Always loof at the target
        myTransform.LookAt(target);
        
        // Stop the observation of the method
        jcsMethod.CallIsFinished();

        log.DebugFormat("DONE Updating {0}", gameObject.name);
    }

    float CheckSideLookKeys(float defaultRotationAngle)
    {
        if (Input.GetKey("q")) {
            return target.eulerAngles.y - headRotation;

        } else if (Input.GetKey("e")) {
            
            return target.eulerAngles.y + headRotation;         
        }

        return defaultRotationAngle;
    }
    
    /// <summary>
    /// Look if the user want to have a change in the camera view
    /// </summary>
    void CheckCameraKeys()
    {
        if (Input.GetKeyDown("1")) {
            // Switch to cockpit camera scale
            CockpitCameraScale();
        }      
    
        if (Input.GetKeyDown("2")) {
            // Switch to near camera scale
            NearCameraScale();
        }
            
        if (Input.GetKeyDown("3")) {
            // Switch to far camera scale
            FarCameraScale();
        }
    }
    
    
    
    void CheckTurnKeys()
    {
        // Turn keys snap the offset straight to the new side, so the Lerp above leaves it
        // unchanged. It only eases later changes of leftRightRotation from a scale switch. If both
        // sides are pressed in one frame, the d/right branch runs last and wins.
        if (Input.GetKeyDown("a") || Input.GetKeyDown("left")) {
            rotationDirection = -1.0f;
            currentLeftRightRotation = rotationDirection * leftRightRotation;
        }
        
        if (Input.GetKeyDown("d") || Input.GetKeyDown("right")) {
            rotationDirection =  1.0f;
            currentLeftRightRotation = rotationDirection * leftRightRotation;                                
        }
    }
    
    
    /// <summary>
    /// Switch the distance from the ship
    /// </summary>
    public void ExplosionCameraScale()
    {
        // Until a turn key has set rotationDirection, it stays 0 and explosionLeftRightRotation
        // has no effect. With ±1 and the default 180, the camera eases round to face the front.
        distance = explosionDistance;
        height = explosionHeight;
        leftRightRotation = explosionLeftRightRotation;
        rotationDamping = explosionRotationDamping;        
    }
    
    
    
    /// <summary>
    /// Switch the distance from the ship
    /// </summary>
    public void FarCameraScale()
    {
        distance = farDistance;
        height = farHeight;
        leftRightRotation = farLeftRightRotation;
        rotationDamping = farRotationDamping;        
    }

    
    
    /// <summary>
    /// Switch the distance from the ship
    /// </summary>
    void NearCameraScale()
    {
        distance = nearDistance;
        height = nearHeight;
        leftRightRotation = nearLeftRightRotation;
        rotationDamping = nearRotationDamping;        
    }
    

    
    /// <summary>
    /// Switch the distance from the ship
    /// </summary>
    void CockpitCameraScale()
    {
        distance = cockpitDistance;
        height = cockpitHeight;
        leftRightRotation = cockpitLeftRightRotation;
        rotationDamping = cockpitRotationDamping;        
    }


    #region LOGGING
    private static readonly JCsLogger log = new JCsLogger(typeof(SmoothFollowSide));
    #endregion

}
