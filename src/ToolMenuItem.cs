/*
 * Adds nothing to DragMenuItem; it only serves as a distinct component type.
 */
using UnityEngine;
public class ToolMenuItem : DragMenuItem {

}
