using UnityEngine;

/// <summary>
/// The bot: steps one cell at a time while an arrow key is held, picks up trees, is hurt by saws
/// and wins the level on the exit.
/// </summary>
public class Player : MonoBehaviour
{
    public float Health = 100f;
    public bool reachedExit;
    public float speed = 6f;
    /// <summary>
    /// The layers of the obstacles, which the bot cannot step into.
    /// </summary>
    public int obstacleLayers;

    const float damage = 34f;

    LevelManager levelManager;
    Vector3 target;

    void Start()
    {
        levelManager = FindObjectOfType<LevelManager>();
        target = transform.position;
    }

    void Update()
    {
        // Slide to the cell of the last step before taking another one
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if ((transform.position - target).magnitude > 0f) return;
        if (!levelManager.countDownFinished || reachedExit || Health <= 0f) return;

        Vector3 step;
        if (Input.GetKey(KeyCode.UpArrow)) step = new Vector3(0f, 1f);
        else if (Input.GetKey(KeyCode.DownArrow)) step = new Vector3(0f, -1f);
        else if (Input.GetKey(KeyCode.LeftArrow)) step = new Vector3(-1f, 0f);
        else if (Input.GetKey(KeyCode.RightArrow)) step = new Vector3(1f, 0f);
        else return;

        // Cell centres lie from -7.5 to 7.5 and from -4.5 to 4.5
        Vector3 next = target + step;
        if (Mathf.Abs(next.x) < 8f && Mathf.Abs(next.y) < 5f && !Physics2D.OverlapPoint(next, obstacleLayers)) target = next;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (reachedExit || Health <= 0f) return;

        switch (other.tag)
        {
            case "Tree":
                Destroy(other.gameObject);
                levelManager.IncreasePickedUpItems();
                break;
            case "Saw":
                SufferDamage();
                break;
            case "Exit":
                reachedExit = true;
                levelManager.victoryCoroutine = levelManager.StartCoroutine(levelManager.Victory());
                break;
        }
    }

    public void SufferDamage()
    {
        // Three hits end the game: 100, 66, 32, then -2
        Health -= damage;
        levelManager.StartCoroutine(levelManager.DecreaseHealth(Health));
    }
}
