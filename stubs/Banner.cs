// Stand-in for the ad banner service: no ad is fetched or shown; Show and Hide only record whether
// the banner would be on screen.
using UnityEngine;

public class Banner : MonoBehaviour
{
    public bool shown;

    public void Show() { shown = true; }
    public void Hide() { shown = false; }
}
