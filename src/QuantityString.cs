/*
 * Stores a list of quantities in a string, four uppercase hex digits per entry followed by the
 * version letter G. Set and GetQuantity grow the string with zero entries when an index lies past
 * its end.
 */
using System.Text;
using DisableLogging;

public class QuantityString
{	
	const int HEX_BITS = 4;
	const int BUCKET_SIZE = 4;
	const int BITS_PER_ENTRY = HEX_BITS * BUCKET_SIZE;
	const int MAX_QUANTITY = 65535; // = F * (16^3) + F * (16^2) + F * (16^1) + F * (16^0)
	
	const char VERSION = 'G';
	
	StringBuilder text;
	
	public string Text
	{
		get {
			return text.ToString();
		}
	}
	
	public QuantityString(string data)
	{
		// Text not ending in G is read as one hex digit per entry and widened; for example "3A"
		// becomes "0003000AG".
		char version = data[data.Length - 1];

		if(version == VERSION)
		{
			text = new StringBuilder(data);
		}
		else
		{
			text = new StringBuilder(data.Length * HEX_BITS + 1);
						
			for(int i = 0; i < data.Length; i++)
			{				
				text.AppendFormat("{0}{1}", "000", data[i]);
			}
			
			text.Append(VERSION);
		}
	}
	
	public QuantityString(int length)
	{		
		int zeroLength = length * HEX_BITS;
		
		text = new StringBuilder(zeroLength + 1);
		text.Append('0', zeroLength);
		text.Append(VERSION);
	}

	public string Set(int index, int quantity)
	{
		if(quantity > MAX_QUANTITY)
		{
			Logger.LogWarning("Max quantity exceeded: " + quantity);
			
			quantity = MAX_QUANTITY;
		}
		
		string hexQuantity = quantity.ToString("X4");
		
		int start = index * HEX_BITS;
		
		// The trailing G counts in Length, so this fires exactly when the entry is missing; at
		// length 9, index 2 starts at 8 and the text grows to "0003000A0000G".
		if(start + HEX_BITS >= text.Length)
		{
			Resize(index + 1);
		}
		for(int i = 0; i < HEX_BITS; i++)
		{
			text[start + i] = hexQuantity[i];
		}
		
		return text.ToString();
	}
	
	public void Resize(int newLength)
	{
		text.Length--;
		int zeroLength = newLength * HEX_BITS;
		text.Append('0', zeroLength - text.Length);
		text.Append(VERSION);
	}

	public int GetQuantity(int index)
	{
		int start = index * HEX_BITS;
		
		if(start + HEX_BITS >= text.Length)
		{
			Resize(index + 1);
		}
		
		// For example "0003000AG" at index 1 reads "000A", which is 10.
		string hexString = text.ToString().Substring(start, HEX_BITS);
		int quantity = int.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
		
		return quantity;
	}
}
