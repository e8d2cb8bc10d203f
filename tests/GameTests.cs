/*
 * Checks the game end to end. Each test builds a fresh scene with Program.Layout and advances it
 * frame by frame through Host.Step, sometimes with keys. It then reads the runner's position, the
 * labels' enabled flags and texts, and the generator's children. Sounds are counted from console
 * output, because the stub AudioSource prints every clip it plays. Everything lives in the static
 * Host scene, which Layout clears first, so a test sees only the objects its own Layout and steps
 * made.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test lays out the game as the start does and steps its frames; the runner starts at (0, -4).
public class GameTests
{
    /// <summary>
    /// Runs once per test, because xUnit makes a new instance for each test; Layout clears the
    /// static Host scene first, so no objects carry over.
    /// </summary>
    private readonly PlayerScript player = Program.Layout();
    private readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Routes every console write, including the stub's "Sound: " lines, into output for Played
        // to count.
        Console.SetOut(this.output);
    }

    private Vector3 Runner => this.player.transform.position;

    private static bool Shown(params GameObject[] labels) => labels.All(l => l.GetComponent<Text>().enabled);

    private static string TextOf(GameObject label) => label.GetComponent<Text>().text;

    /// <summary>
    /// Splitting on the marker gives one more piece than there are matches: two plays of jump split
    /// the text into three parts, so the result is 2.
    /// </summary>
    private int Played(string sound) => this.output.ToString().Split("Sound: " + sound).Length - 1;

    /// <summary>
    /// A Transform enumerates its direct children as a plain IEnumerable, hence the Cast; only
    /// objects parented under the generator are returned.
    /// </summary>
    private GameObject[] Children() => this.player.generator.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();

    private GameObject[] Children(string tag) => this.Children().Where(o => o.tag == tag).ToArray();

    private void Steps(int frames)
    {
        for (int i = 0; i < frames; ++i)
        {
            Host.Step();
        }
    }

    private void RunIntoObstacle()
    {
        // Caps the wait at 1000 frames, 20 seconds at 0.02 each, so a run that never hits anything
        // fails the assertion instead of looping forever.
        for (int i = 0; i < 1000 && !Shown(this.player.gameOverText); ++i)
        {
            Host.Step();
        }
        Assert.True(Shown(this.player.gameOverText));
    }

    // A row of one tile's first run: its count, each gap from x 20 (the template floor's edge) on, and its y.
    private static void AssertRow(GameObject[] row, int least, int most, float minGap, float maxGap, float minY, float maxY)
    {
        Assert.InRange(row.Length, least, most);
        float last = 20f;
        foreach (Vector3 p in row.Select(o => o.transform.position).OrderBy(p => p.x))
        {
            // The slack of 0.001 absorbs float rounding in the positions.
            Assert.InRange(p.x - last, minGap - 0.001f, maxGap + 0.001f);
            Assert.InRange(p.y, minY, maxY);
            last = p.x;
        }
    }

    [Fact]
    public void WaitsForAKeyAtTheStart()
    {
        this.Steps(50);
        Assert.True(Shown(this.player.readyText, this.player.continueText));
        Assert.Equal(0f, this.Runner.x);
        Assert.Equal("Score: 0", TextOf(this.player.scoreText));

        Host.Step(KeyCode.Return);
        Assert.False(Shown(this.player.readyText) || Shown(this.player.continueText));
        this.Steps(10);
        Assert.True(this.Runner.x > 0f);
    }

    [Fact]
    public void RunsAtPlayerSpeedAndScoresWholeSeconds()
    {
        Host.Step(KeyCode.Return);
        this.Steps(75);
        // 75 frames of 0.02 s make 1.5 s; at playerSpeed 5 that is 7.5, and the label is expected
        // to read 1 for those 1.5 s.
        Assert.Equal(7.5, this.Runner.x, 2);
        Assert.Equal("Score: 1", TextOf(this.player.scoreText));
    }

    [Fact]
    public void JumpsOnceFromTheFloorAndClearsAnObstacle()
    {
        Animator animator = this.player.GetComponent<Animator>();
        Host.Step(KeyCode.Return);
        Host.Step(KeyCode.Space);
        this.Steps(10);
        // The impulse of 25 on mass 2 gives 12.5 upward. After 10 frames against 29.43, the rise
        // is about 12.5·0.2 − 29.43·0.2²/2 ≈ 1.9, well above the −3 mark.
        Assert.True(this.Runner.y > -3f && animator.GetBool("jump"));
        Host.Step(KeyCode.Space);
        // Landing takes about 2·12.5/29.43 ≈ 0.85 s, some 43 frames. So 60 frames bring the runner
        // back onto the floor's top at −4: the floor's centre at −5 plus half of each box's height
        // of 1.
        this.Steps(60);
        Assert.Equal(1, this.Played("jump"));
        Assert.Equal(-4.0, this.Runner.y, 3);
        Assert.False(animator.GetBool("jump"));

        float obstacleX = this.Children("obstacle").Min(o => o.transform.position.x);
        // Boxes of width 1 overlap once their x values differ by less than 1, so 2.2 to the left
        // leaves 1.2 of run before the obstacle. The jump is then high enough to pass over its
        // top, which lies below −3.4.
        this.player.transform.position = new Vector3(obstacleX - 2.2f, -4f);
        Host.Step(KeyCode.Space);
        this.Steps(50);
        Assert.False(Shown(this.player.gameOverText));
        Assert.True(this.Runner.x > obstacleX + 1f);
    }

    [Fact]
    public void HittingAnObstacleEndsTheRunOnce()
    {
        Host.Step(KeyCode.Return);
        this.RunIntoObstacle();
        string score = TextOf(this.player.scoreText);
        Assert.True(Shown(this.player.finalScoreText, this.player.bestScoreText, this.player.continueText));
        Assert.Equal(score, TextOf(this.player.finalScoreText));
        Assert.Equal(score.Replace("Score", "Best"), TextOf(this.player.bestScoreText));
        float x = this.Runner.x;
        this.Steps(50);
        Assert.Equal(x, this.Runner.x);
        Assert.Equal(score, TextOf(this.player.scoreText));

        // A second obstacle hit while the game is over.
        float nextX = this.Children("obstacle").Select(o => o.transform.position.x).Where(o => o > x + 1f).Min();
        // 0.9 to the left is already inside the overlap width of 1, so the next physics step
        // pushes the runner out and sends a fresh collision. The game over sound must still have
        // played only once.
        this.player.transform.position = new Vector3(nextX - 0.9f, -4f);
        this.Steps(2);
        Assert.Equal(1, this.Played("game over"));
    }

    [Fact]
    public void AKeyAfterGameOverRestartsAndKeepsTheBest()
    {
        Host.Step(KeyCode.Return);
        this.RunIntoObstacle();
        string best = TextOf(this.player.bestScoreText);
        GameObject[] old = this.Children();

        Host.Step(KeyCode.Return);
        Assert.Equal(0f, this.Runner.x);
        Host.Step();
        Assert.Equal("Score: 0", TextOf(this.player.scoreText));
        Assert.False(new[] { this.player.gameOverText, this.player.finalScoreText, this.player.bestScoreText,
                             this.player.continueText }.Any(l => Shown(l)));
        // Every child after the restart is new and lies beyond 19, near the template floor's edge
        // at 20, so none of the old run's children remain.
        Assert.All(this.Children(), o => Assert.True(!old.Contains(o) && o.transform.position.x > 19f));

        // A shorter second run leaves the best as it was.
        float obstacleX = this.Children("obstacle").Min(o => o.transform.position.x);
        // 1.5 from the obstacle leaves 0.5 of run, 0.1 s at speed 5, so the run ends well under a
        // second and scores 0.
        this.player.transform.position = new Vector3(obstacleX - 1.5f, -4f);
        this.RunIntoObstacle();
        Assert.Equal("Score: 0", TextOf(this.player.finalScoreText));
        Assert.Equal(best, TextOf(this.player.bestScoreText));
    }

    [Fact]
    public void AddsATileAheadAndClearsBehind()
    {
        Host.Step();
        // One Step lays the first tile: a single floor clone at x 40, one template width past the
        // template floor at 0.
        Assert.Equal(40f, this.Children("floor").Single().transform.position.x);
        GameObject[] clouds = this.Children().Where(o => o.GetComponent<Cloud>() != null).ToArray();
        AssertRow(this.Children("obstacle"), 7, 8, 5f, 10f, -4.26f, -3.93f);
        AssertRow(this.Children("Untagged").Except(clouds).ToArray(), 10, 12, 2f, 9f, -3.5f, -2.5f);
        AssertRow(clouds, 10, 14, 2f, 10f, -2.4f, 0.25f);
        Assert.All(clouds, o => Assert.InRange(o.transform.localScale.x, 0.05f, 0.2f));

        // The next tile comes once the runner is within 10 of the newest tile's x.
        this.player.transform.position = new Vector3(29.9f, 50f);
        Host.Step();
        Assert.Single(this.Children("floor"));
        this.player.transform.position = new Vector3(30f, 50f);
        Host.Step();
        Assert.Equal(80f, this.Children("floor").Max(o => o.transform.position.x));
        Assert.InRange(this.Children("obstacle").Length, 14, 16);

        // Past 70, a tile at 120 is added and the children more than 20 behind the runner are gone
        // (clouds drift a little after the clear).
        this.player.transform.position = new Vector3(70f, 50f);
        Host.Step();
        // The floor at 40 lies more than 20 behind 70, so it is cleared, leaving 80 and 120.
        Assert.Equal(new[] { 80f, 120f }, this.Children("floor").Select(o => o.transform.position.x));
        Assert.All(this.Children(), o => Assert.True(o.transform.position.x > 49.9f));
    }

    [Fact]
    public void CameraFollowsTheRunnerAndHoldsItsHeight()
    {
        // The camera is the runner's only child, the one made in Layout.
        Transform camera = this.player.transform.Cast<Transform>().Single();
        Host.Step(KeyCode.Return);
        Host.Step(KeyCode.Space);
        this.Steps(15);
        Assert.True(this.Runner.y > -3f);
        // After 15 frames the runner is in the air, yet the camera must match its x while its y
        // stays at 0.
        Assert.Equal(this.Runner.x, camera.position.x, 4);
        Assert.Equal(0.0, camera.position.y, 4);
    }

    [Fact]
    public void CloudsDriftLeft()
    {
        Host.Step();
        Transform cloud = this.Children().First(o => o.GetComponent<Cloud>() != null).transform;
        float x = cloud.position.x;
        Host.Step();
        // A drift of 0.75 per second is 0.015 per frame of 0.02 s.
        Assert.Equal(x - 0.75 * Time.deltaTime, cloud.position.x, 4);
    }

    [Fact]
    public void EscapeQuits()
    {
        Host.Step(KeyCode.Escape);
        Assert.True(Application.quitCalled);
    }

    [Fact]
    public void TouchingTheFinishPutsTheRunnerBackAtItsStart()
    {
        // Made before the first Step, so it is already in the scene and collides from the start.
        GameObject finish = new GameObject { tag = "finish" };
        finish.transform.position = new Vector3(3f, -4f);
        finish.AddComponent<BoxCollider2D>();
        Host.Step(KeyCode.Return);
        this.Steps(30);
        // Contact comes when the runner reaches x 2, one box width short of 3, after about 0.4 s
        // or 20 frames. The last 10 frames then run it back to about 1 from 0.
        Assert.InRange(this.Runner.x, 0.5f, 1.5f);
    }
}
