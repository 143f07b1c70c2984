/*
 * Colours a card's sprites and labels for a rarity. Stars fill up to the rarity's rank, and each
 * card part takes a colour from the rarity's palette, chosen through a per-rank index table.
 */
using UnityEngine;

public class CardColorizer : MonoBehaviour
{
	public CardColorizer()
	{
	}

	public void Set(string rarity)
	{
		RarityData rarityData = DatabaseAsset<RarityData>.Get(rarity);
		// Each row is a rank (row 0 for rank 1), and each of the nine columns is one card part;
		// each value is an index into rarityData.colour.
		int[,] array = new int[,]
		{
			{
				0,
				2,
				0,
				1,
				1,
				2,
				2,
				3,
				0
			},
			{
				0,
				1,
				0,
				1,
				3,
				1,
				2,
				2,
				3
			},
			{
				0,
				0,
				2,
				1,
				3,
				0,
				0,
				0,
				3
			},
			{
				0,
				2,
				2,
				1,
				1,
				0,
				0,
				0,
				1
			}
		};
		for (int i = 0; i < this.stars.Length; i++)
		{
			if (i < rarityData.rank)
			{
				this.stars[i].spriteName = "card_star_full";
			}
			else
			{
				this.stars[i].spriteName = "card_star_empty";
			}
		}
		// Ranks must be 1 to 4 to land in the table, and the palette needs at least four colours,
		// since indices go up to 3.
		int rankIndex = rarityData.rank - 1;
		Color[] colour = rarityData.colour;
		for (int j = 0; j < this.gradientSprites.Length; j++)
		{
			// For example, rank 2 reads row 1: gradients use colour[0], borders colour[1], outer
			// tab fills colour[2] and inner tab fills colour[3].
			this.gradientSprites[j].color = colour[array[rankIndex, 0]];
		}
		for (int k = 0; k < this.borders.Length; k++)
		{
			this.borders[k].color = colour[array[rankIndex, 1]];
		}
		for (int l = 0; l < this.outerTabFills.Length; l++)
		{
			this.outerTabFills[l].color = colour[array[rankIndex, 7]];
		}
		for (int m = 0; m < this.innerTabFills.Length; m++)
		{
			this.innerTabFills[m].color = colour[array[rankIndex, 8]];
		}
		this.title.color = colour[array[rankIndex, 2]];
		this.backgroundTop.color = colour[array[rankIndex, 3]];
		for (int n = 0; n < this.backgroundBottom.Length; n++)
		{
			this.backgroundBottom[n].color = colour[array[rankIndex, 4]];
		}
		for (int t = 0; t < this.backgroundTops.Length; t++)
		{
			this.backgroundTops[t].color = colour[array[rankIndex, 3]];
		}
		// The single sprites and the bottom label are optional and are skipped when unassigned.
		if (this.nameFill != null)
		{
			this.nameFill.color = colour[array[rankIndex, 5]];
		}
		if (this.tabFill != null)
		{
			this.tabFill.color = colour[array[rankIndex, 6]];
		}
		if (this.tabFill2 != null)
		{
			this.tabFill2.color = colour[array[rankIndex, 6]];
		}
		if (this.bottomText != null)
		{
			this.bottomText.color = colour[array[rankIndex, 2]];
		}
	}

	public UISprite[] gradientSprites;

	public UISprite[] borders;

	public UISprite backgroundTop;

	public UISprite nameFill;

	public UISprite tabFill;

	public UISprite tabFill2;

	public UISprite[] backgroundBottom;

	public UISprite[] stars;

	public UILabel title;

	public UILabel bottomText;

	public UISprite[] outerTabFills;

	public UISprite[] innerTabFills;

	public UISprite[] backgroundTops;
}
