/*
 * A database of FusionTemplateData; new entries start as a fresh FusionTemplateData.
 */
using UnityEngine;


public class FusionTemplateAsset : DatabaseAsset<FusionTemplateData>
{
    public override FusionTemplateData DefaultEntry()
    {
        return new FusionTemplateData();
    }
}
