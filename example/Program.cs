// The engine's part: lays out the objects that the scripts expect and steps the frames, with the console as the screen.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    // Hands back the runner: its public fields reach the texts and the Generator's object, and the camera is its child.
    public static PlayerScript Layout()
    {
        Host.NewScene();
        GameObject floor = Box("floor", 0f, -5f, 40f);
        GameObject runner = Box("Player", 0f, -4f, 1f);
        Rigidbody2D body = runner.AddComponent<Rigidbody2D>();
        // A jump of 25 then rises 12.5 a second against a gravity of 29.43, high and long enough to clear an obstacle.
        body.mass = 2f;
        body.gravityScale = 3f;
        runner.AddComponent<AudioSource>();
        runner.AddComponent<Animator>();

        GameObject camera = new GameObject();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.transform.SetParent(runner.transform);
        camera.AddComponent<CameraScript>();

        GameObject cloud = new GameObject();
        cloud.AddComponent<Cloud>();
        Generator generator = new GameObject().AddComponent<Generator>();
        generator.player = runner;
        generator.floor = floor;
        generator.obstacle = Prefab(Box("obstacle", 0f, 0f, 1f));
        generator.cloud = Prefab(cloud);
        generator.allTrees = new[] { Prefab(Tree(-3.5f)), Prefab(Tree(-3f)), Prefab(Tree(-2.5f)) };

        PlayerScript player = runner.AddComponent<PlayerScript>();
        player.playerSpeed = 5f;
        player.jumpSpeed = 25f;
        player.generator = generator.gameObject;
        player.scoreText = Label("Score: 0");
        player.gameOverText = Label("Game over");
        player.finalScoreText = Label("");
        player.bestScoreText = Label("");
        player.continueText = Label("Press a key to run");
        player.readyText = Label("Ready? Space jumps, Esc quits");
        player.jumpSound = new AudioClip { name = "jump" };
        player.gameOverSound = new AudioClip { name = "game over" };
        return player;
    }

    public static void Main()
    {
        PlayerScript player = Layout();
        GameObject[] texts = { player.scoreText, player.gameOverText, player.finalScoreText,
                               player.bestScoreText, player.continueText, player.readyText };
        string shown = null;
        while (!Application.quitCalled)
        {
            List<KeyCode> keys = new List<KeyCode>();
            while (System.Console.KeyAvailable)
            {
                keys.Add((KeyCode)System.Console.ReadKey(true).Key);
            }
            Host.Step(keys.ToArray());
            string line = string.Join(" | ", texts.Select(t => t.GetComponent<Text>()).Where(t => t.enabled).Select(t => t.text));
            if (line != shown)
            {
                System.Console.WriteLine(shown = line);
            }
            Thread.Sleep(20);
        }
    }

    private static GameObject Box(string tag, float x, float y, float width)
    {
        GameObject box = new GameObject { tag = tag };
        box.transform.position = new Vector3(x, y);
        box.transform.localScale = new Vector3(width, 1f, 1f);
        box.AddComponent<BoxCollider2D>();
        return box;
    }

    private static GameObject Tree(float y)
    {
        GameObject tree = new GameObject();
        tree.transform.position = new Vector3(0f, y);
        return tree;
    }

    // Kept out of the running scene, as assets are: only its clones join it.
    private static GameObject Prefab(GameObject asset)
    {
        Host.scene.Remove(asset);
        return asset;
    }

    private static GameObject Label(string text)
    {
        GameObject label = new GameObject();
        label.AddComponent<Text>().text = text;
        return label;
    }
}
