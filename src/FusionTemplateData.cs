/*
 * A fusion template entry holding a Vector2 dimensions value and a room string.
 */
using UnityEngine;


[System.Serializable]
public class FusionTemplateData : BaseData
{
    [SerializeField]
    public Vector2 dimensions;
    public string room;
}
