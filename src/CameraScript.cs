using UnityEngine;

public class CameraScript : MonoBehaviour
{
    private float startY;

    // Use this for initialization
    void Start()
    {
        // Captured once so that LateUpdate can hold the camera at this height for the whole run.
        this.startY = this.transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// LateUpdate runs after every Update, so any x or z change made this frame is kept and only y
    /// is pinned back.
    /// </summary>
    void LateUpdate()
    {
        this.transform.position = new Vector3(this.transform.position.x, 
                                              this.startY,
                                              this.transform.position.z);
    }
}
