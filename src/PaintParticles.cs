/*
 * Before the base activation, tints the particles' start colour with the current paint colour,
 * looked up by key. The tint is applied only while emission is off.
 */
using UnityEngine;

public class PaintParticles : ActivateParticles {

	protected override void Activate()
    {
        if(!particles.enableEmission)
        {
            string paintKey = Messenger.Request<string>("GetPaintColour");
            if (!string.IsNullOrEmpty(paintKey))
            {
                particles.startColor = DatabaseAsset<PaintColourData>.Get(paintKey).colour;
            }
        }

        base.Activate();
    }
}
