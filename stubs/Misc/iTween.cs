// Stand-in for iTween: only the component type, which the game looks up and destroys.
using UnityEngine;

public class iTween : MonoBehaviour
{
}
