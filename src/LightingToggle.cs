using UnityEngine;
using System.Collections.Generic;
using DisableLogging;
using Logger = DisableLogging.Logger;

/// <summary>
/// Swaps the background materials between lit and unlit Spine shaders and enables or disables the
/// hotel lights to match.
/// </summary>
public class LightingToggle : MonoBehaviour
{
	private Shader ogShader;
	private Shader litShader;
	private Shader unlitShader;

	public List<Material> bgMaterials;

	private List<GameObject> lights;

	public UILabel lightingLabel;
	bool lighting = true;

	void Awake()
	{
		//Cache oringinal shader and get the shaders we need to switch to
		ogShader = bgMaterials[0].shader;
		litShader = Shader.Find("Spine/Skeleton Lit");
		if(litShader == null)
		{
			Logger.LogError("Lit Shader is null");
		}
		else
		{
			Logger.Log("Lit Shader is" + (litShader.isSupported ? string.Empty : " not") + " supported");
		}
		unlitShader = Shader.Find("Spine/Skeleton");

		//Check whether we match the desired start condition
		lighting = (ogShader == litShader);
		lightingLabel.text = "Lighting\nis " + (lighting ? "on" : "off");
	}

	public void ToggleDynamicLighting()
	{
		var go = GameObject.Find("HotelRoot/Background");

		if(go == null)
			return;

		// Lights are gathered once, including inactive ones, so lights switched off earlier are
		// found again.
		if(lights == null)
		{
			lights = new List<GameObject>();

			//Cache the lights we are going to have
			var gos = GameObject.Find("HotelRoot").GetComponentsInChildren<Light>(true);
			foreach(var light in gos)
			{
				lights.Add(light.gameObject);
			}
		}
	
		if(lighting)
		{
			//Switch to unlit
			foreach(var mat in bgMaterials)
			{
				mat.shader = unlitShader;
			}

			//Turn off all the extraneous lights in the background for a performance boost
			foreach(var light in lights)
			{
				light.gameObject.SetActive(false);
			}

			lighting = false;
			lightingLabel.text = "Lighting\nis off";
		}
		else
		{
			//Switch to lit
			foreach(var mat in bgMaterials)
			{
				mat.shader = litShader;
			}

			//Enable the background lights
			foreach(var light in lights)
			{
				light.gameObject.SetActive(true);
			}

			lighting = true;
			lightingLabel.text = "Lighting\nis on";
		}
	}

	/// <summary>
	/// Puts the original shader back, since the edited materials are shared assets and the change
	/// would otherwise remain.
	/// </summary>
	public void Die()
	{
		if(ogShader != null && bgMaterials!= null)
		{
			foreach(var mat in bgMaterials)
				mat.shader = ogShader;
		}
	}
}
