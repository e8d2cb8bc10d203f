/*
 * Controls the running player and the round's flow: a fixed horizontal speed, Space to jump, a
 * time-based score, and the text shown on game over. Update reads input and marks a jump in
 * jumpStarted, and FixedUpdate applies it as a physics impulse. The floor tag clears isInAir,
 * which allows the next jump. Hitting an obstacle sets gameOver, which stops input, movement and
 * scoring until any key calls Reset, and Reset also resets the generator.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerScript : MonoBehaviour
{
    public float playerSpeed = 5f;
    public float jumpSpeed = 25f;

    public GameObject scoreText;
    // The texts below are managed by player, because it knows the status of both cow and player
    public GameObject gameOverText;
    public GameObject finalScoreText;
    public GameObject bestScoreText;
    public GameObject continueText;
    public GameObject readyText;
    
    // states 
    private bool gameOver = true;
    private bool jumpStarted = false;
    private bool isInAir = false;
    private Vector2 startPosition;

    public GameObject generator;

    public AudioClip jumpSound;
    public AudioClip gameOverSound;

    private float score = 0;
    private int bestScore = 0;


    // Use this for initialization
    void Start()
    {
        this.startPosition = this.transform.position;
        this.Reset();
        // Reset clears gameOver, so it is set again to hold the ready screen until the first key
        // press, which runs Reset a second time.
        this.gameOver = true;
        this.continueText.GetComponent<Text>().enabled = true;
        this.readyText.GetComponent<Text>().enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // for debug in Unity keyboard
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        // gameOver
        if (this.gameOver)
        {
            // player can reset after game over
            if (Input.anyKeyDown)
            {
                this.Reset();
            }
            // Returning here skips jumping and scoring while the round is over.
            return;
        }

        // jumping
        if (!this.isInAir && Input.GetKeyDown(KeyCode.Space))
        {
            GetComponent<AudioSource>().PlayOneShot(this.jumpSound);
            GetComponent<Animator>().SetBool("jump", true);
            this.jumpStarted = true;
        }

        // update score in gameplay
        this.score += Time.deltaTime;
        this.scoreText.GetComponent<Text>().text = "Score: " + (int)this.score;
        
    }

    // FixedUpdate is called before Update
    void FixedUpdate()
    {
        // skip fixedupdate when game is over 
        if (this.gameOver) { return; }
        
        Rigidbody2D rb = GetComponent<Rigidbody2D>();

        if (this.jumpStarted)
        {
            // An impulse changes vertical velocity at once by jumpSpeed divided by the body's
            // mass, and gravity then brings the player down.
            rb.AddForce(new Vector2(0, this.jumpSpeed), ForceMode2D.Impulse);
            this.jumpStarted = false;
            this.isInAir = true;
        }
        // The x velocity is overwritten every physics step so the run speed stays constant, while
        // y is left to gravity and the jump.
        rb.velocity = new Vector2(this.playerSpeed, rb.velocity.y);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "floor")
        {
            this.isInAir = false;
            GetComponent<Animator>().SetBool("jump", false);
        }

        // The gameOver check stops repeated obstacle contacts from replaying the sound and text.
        if (collision.gameObject.tag == "obstacle" && !this.gameOver)
        {
            this.GameOver();
        }

        // warning!! should follow Generator rule
        if (collision.gameObject.tag == "finish")
        {
            // Only the position is reset here. The score, the generator and gameOver stay
            // unchanged.
            this.transform.position = this.startPosition;
        }
    }

    private void Reset()
    {
        // set up the game
        this.gameOverText.GetComponent<Text>().enabled = false;
        this.finalScoreText.GetComponent<Text>().enabled = false;
        this.bestScoreText.GetComponent<Text>().enabled = false;
        this.continueText.GetComponent<Text>().enabled = false;
        this.readyText.GetComponent<Text>().enabled = false;
        this.transform.position = this.startPosition;
        // The generator is reset together with the player so the restarted run begins with an
        // empty level at the template floor.
        this.generator.GetComponent<Generator>().Reset();
        
        // reset variables
        this.score = 0;
        this.gameOver = false;
    }

    private void GameOver()
    {
        this.gameOver = true;
        GetComponent<AudioSource>().PlayOneShot(this.gameOverSound);

        // update best score
        if ((int)this.score > this.bestScore)
        {
            this.bestScore = (int)this.score;
        }
        
        // update texts
        this.finalScoreText.GetComponent<Text>().text = "Score: " + (int)this.score;
        this.bestScoreText.GetComponent<Text>().text = "Best: " + this.bestScore;
        
        this.gameOverText.GetComponent<Text>().enabled = true;
        this.finalScoreText.GetComponent<Text>().enabled = true;
        this.bestScoreText.GetComponent<Text>().enabled = true;
        this.continueText.GetComponent<Text>().enabled = true;
    }
}
