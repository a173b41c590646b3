// Stand-in for NGUI's UIAtlas: the sprite sheet a UISprite refers to; holds no images.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
