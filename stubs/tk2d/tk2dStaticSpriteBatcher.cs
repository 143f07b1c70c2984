// Stand-in for 2D Toolkit's tk2dStaticSpriteBatcher: the batched mesh's renderer, which the game sorts.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dStaticSpriteBatcher : MonoBehaviour
{
}
