using UnityEngine;

/// <summary>
/// A saw moves along its directions once the countdown has finished and bounces back at the
/// board's edges. Higher behaviours are faster.
/// </summary>
public class Saw : MonoBehaviour
{
    int behavior;
    int xDir, yDir;
    LevelManager levelManager;

    public void SetBehavior(int behavior)
    {
        this.behavior = behavior;
    }

    public void SetDirections(int xDir, int yDir)
    {
        this.xDir = xDir;
        this.yDir = yDir;
    }

    void Start()
    {
        levelManager = FindObjectOfType<LevelManager>();

        // A saw given no directions picks random ones
        while (xDir == 0 && yDir == 0) SetDirections(Random.Range(-1, 2), Random.Range(-1, 2));
    }

    void Update()
    {
        if (!levelManager.countDownFinished) return;

        // Behaviour 0 moves one cell a second, behaviour 10 six
        float speed = 1f + behavior * 0.5f;
        Vector3 position = transform.position + new Vector3(xDir, yDir) * (speed * Time.deltaTime);

        // Cell centres lie from -7.5 to 7.5 and from -4.5 to 4.5
        if (Mathf.Abs(position.x) > 7.5f)
        {
            xDir = -xDir;
            position.x = Mathf.Clamp(position.x, -7.5f, 7.5f);
        }
        if (Mathf.Abs(position.y) > 4.5f)
        {
            yDir = -yDir;
            position.y = Mathf.Clamp(position.y, -4.5f, 4.5f);
        }
        transform.position = position;
    }
}
