/*
 * Generates an endless scrolling level by cloning a floor tile, obstacles, trees and clouds ahead
 * of the player and deleting what falls behind. Each frame Update checks whether the player has
 * neared the current tile's position; if so nextFloor places the next tile one floor width further
 * on and scatters objects after the last x used for each kind, then clearFloor removes old
 * children. All spawned objects are parented to this transform, so Reset, which PlayerScript calls
 * on restart, can rewind the positions and destroy them all at once.
 */
using UnityEngine;

public class Generator : MonoBehaviour
{
    public GameObject player;
    public GameObject obstacle;
    public GameObject floor;
    public GameObject cloud;
    public GameObject[] allTrees;
    
    // spawn area
    private float floorX;
    private float floorY;
    private float floorWidth;

    // tracks last position by x coordinates
    private float lastObstacleX;
    private float lastTreeX;
    private float lastCloudX;

    // obstacles
    private int minObstaclePerFloor = 7;
    private int maxObstaclePerFloor = 8;
    private float minObstacleDistance = 5f;
    private float maxObstacleDistance = 10f;
    private float minObstacleY = -3.93f; // original y min, max: [-3.93, -4.26]
    private float maxObstacleY = -4.26f;

    // trees
    private int minTreePerFloor = 10;
    private int maxTreePerFloor = 12;
    private float minTreeDistance = 2f;
    private float maxTreeDistance = 9f;

    // clouds
    private int minCloudPerFloor = 10;
    private int maxCloudPerFloor = 14;
    private float minCloudDistance = 2f;
    private float maxCloudDistance = 10f;
    private float minCloudY = -2.4f;
    private float maxCloudY = 0.25f;
    private float maxCloudScale = 0.2f;
    private float minCloudScale = 0.05f;

    // Use this for initialization
    void Start()
    {
        // The floor's x scale is used as its width in world units, so the floor sprite is taken to
        // be one unit wide at scale 1.
        this.floorWidth = this.floor.transform.localScale.x;
        this.Reset();
    }

    // Update is called once per frame
    void Update()
    {
        // Triggers a quarter width before the current tile's x. With floorX 40 and width 40, a new
        // tile appears once the player reaches x 30, and the next check moves to 70.
        if (this.player.transform.position.x >= this.floorX - this.floorWidth / 4f)
        {
            this.nextFloor();
            this.clearFloor();
        }
    }

    private void nextFloor()
    {
        this.floorX += this.floorWidth;

        // clone floor(x = 0)
        GameObject newFloor = Instantiate(this.floor, new Vector3(this.floorX, this.floorY),
                                        Quaternion.identity);
        newFloor.transform.SetParent(this.transform);

        // edge case, last tile contains nothing
        if (this.lastTreeX < this.lastObstacleX)
        {
            this.lastTreeX = this.lastObstacleX;
        }
        if (this.lastCloudX < this.lastObstacleX)
        {
            this.lastCloudX = this.lastObstacleX;
        }

        // create obstacles
        int obstaclePerFloor = Random.Range(this.minObstaclePerFloor, this.maxObstaclePerFloor + 1);
        for (int i = 0; i < obstaclePerFloor; ++i)
        {
            // Each obstacle sits 5 to 10 units past the previous one, so eight obstacles advance
            // the frontier by 40 to 80 units, which can run past the tile just placed.
            float x = this.lastObstacleX + Random.Range(this.minObstacleDistance, this.maxObstacleDistance); 
            float y = Random.Range(this.minObstacleY, this.maxObstacleY);
            GameObject tmpObstacle = Instantiate(this.obstacle, new Vector3(x, y),
                                                  Quaternion.identity);
            tmpObstacle.transform.SetParent(this.transform);
            this.lastObstacleX = tmpObstacle.transform.position.x;
        }

        // create trees
        int treePerFloor = Random.Range(this.minTreePerFloor, this.maxTreePerFloor + 1);
        for (int i = 0; i < treePerFloor; ++i)
        {
            // A random prefab is picked from allTrees, and its own y is kept so each tree type
            // stays at its designed height.
            GameObject tree = this.allTrees[Random.Range(0, this.allTrees.Length)];
            float x = this.lastTreeX + Random.Range(this.minTreeDistance, this.maxTreeDistance); 
            float y = tree.transform.position.y;
            GameObject tmpTree = Instantiate(tree, new Vector3(x, y), Quaternion.identity);
            tmpTree.transform.SetParent(this.transform);
            this.lastTreeX = tmpTree.transform.position.x;
        }

        // create clouds
        int cloudPerFloor = Random.Range(this.minCloudPerFloor, this.maxCloudPerFloor + 1);
        for (int i = 0; i < cloudPerFloor; ++i)
        {
            float x = this.lastCloudX + Random.Range(this.minCloudDistance, this.maxCloudDistance);
            float y = Random.Range(this.minCloudY, this.maxCloudY);
            GameObject tmpCloud = Instantiate(this.cloud, new Vector3(x, y), Quaternion.identity);
            tmpCloud.transform.SetParent(this.transform);
            // One random factor is used on all three axes so clouds shrink or grow without
            // distortion.
            float cloudScale = Random.Range(this.minCloudScale, this.maxCloudScale);
            tmpCloud.transform.localScale = new Vector3(cloudScale, cloudScale, cloudScale);
            this.lastCloudX = tmpCloud.transform.position.x;
        }
    }

    private void clearFloor()
    {
        // Destroy takes effect only after the current frame's update, so removing children while
        // looping over them is allowed here.
        foreach(Transform tmpTransform in this.transform)
        {
            // clear obj that when player is out of player's position by width / 2 away
            if (tmpTransform.position.x < this.player.transform.position.x - this.floorWidth / 2f)
            {
                Destroy(tmpTransform.gameObject);
            }
        }
    }

    public void Reset()
    {
        // Positions are read again from the floor template on every call, so the level always
        // restarts from the template's placement.
        this.floorX = this.floor.transform.position.x;
        this.floorY = this.floor.transform.position.y;

        // All three spawn fronts start at the right edge of the template tile, e.g. x 20 for a
        // tile at 0 with width 40.
        this.lastObstacleX = this.floorX + this.floorWidth / 2f;
        this.lastTreeX = this.floorX + this.floorWidth / 2f;
        this.lastCloudX = this.floorX + this.floorWidth / 2f;

        // clear all objects
        foreach(Transform tmpTransform in this.transform)
        {
            Destroy(tmpTransform.gameObject);
        }
    }
}
