// Stand-in for Unity's UI (texts, images, buttons and their click event), with only the members
// that the game's scripts and the host call. Nothing is drawn: each keeps the state it was given.
using System;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action listeners;

        public void AddListener(Action call) { listeners += call; }
        public void Invoke() { listeners?.Invoke(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();

        public Image image { get { return GetComponent<Image>(); } }
    }
}
