using UnityEngine;

/// <summary>
/// An obstacle shows the sprite of the current section of the story.
/// </summary>
public class Obstacle : MonoBehaviour
{
    public Sprite[] sprites;

    static int section;

    public static void UpdateSectionNumber()
    {
        // Three story levels a section, as with the level colours: levels 1 to 3 are section 0
        section = Mathf.CeilToInt(LevelManager.level / 3f) - 1;
    }

    void Start()
    {
        GetComponent<SpriteRenderer>().sprite = sprites[section];
    }
}
