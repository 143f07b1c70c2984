/*
 * A newspaper with a helper that sets its panel depth.
 */
using UnityEngine;

public class FallingNewspaper : Newspaper {
	public UIPanel panel;

	private void SetPanelDepth(int d) {
		panel.depth = d;
	}
}
