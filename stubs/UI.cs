// Stand-in for Unity's UI text: it only holds the text.
namespace UnityEngine.UI;

public class Text : Behaviour
{
    public string text;
}
