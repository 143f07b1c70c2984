/*
 * Keeps boolean flags as a string of hexadecimal digits, four flags per digit, followed by a
 * version letter. Set and IsSet find the digit for an index, parse it, and then test or change one
 * bit. When an index is beyond capacity, both first grow the string with '0' digits and log a
 * warning. Set returns the whole updated text.
 */
using System.Text;
using DisableLogging;

public class BitmaskString
{
    public const char VERSION = 'G';  // used at the end of the string, allows us to add more bit flags in the future

    private StringBuilder text;

    public BitmaskString(string data)
    {
        // Used as given: MaxLength treats the last character as the version letter, whatever it
        // is.
        text = new StringBuilder(data);
    }

    public BitmaskString(int length)
    {
        // Gives one digit more than strictly needed when length is a multiple of 4: length 8
        // yields "000G", with MaxLength (4-1)*4 = 12.
        int l = length / 4 + 1;
        text = new StringBuilder(l);
        text.Append('0', l);
        text.Append(VERSION);
    }

    public string Text
    {
        get { return text.ToString(); }
    }

    public int MaxLength
    {
        get { return (text.Length - 1) * 4; } // note the -1 is for the version letter
    }

    public void ChangeLength(int length)
    {
        if (length > MaxLength)
        {
            // Drops the version letter, pads to length/4+1 digits and re-appends the letter; "00G"
            // grown to 10 becomes "00", then "000", then "000G".
            text.Length--;
            int l = length / 4 + 1;
            text.Append('0', l - text.Length);
            text.Append(VERSION);
        }
    }

    public string Set(int index, bool on)
    {
        CheckIndexAndResize(index);

        int bitmaskIndex = index / 4;
        string hexStr = text.ToString().Substring(bitmaskIndex, 1);

        int val = -1;
        if (int.TryParse(hexStr, System.Globalization.NumberStyles.HexNumber, null, out val))
        {
            // Index 6 is digit 6/4 = 1 from the left and bit 1 << 2 = 4 within it, so a digit '1'
            // becomes '5' when set.
            int o = 1 << index % 4;

            if (on)
            {
                val |= o;
            }
            else
            {
                val &= ~o;
            }

            // The value stays between 0 and 15, so "X" always yields exactly one uppercase hex
            // digit.
            text[bitmaskIndex] = val.ToString("X")[0];
        }
        else
        {
            // On a parse failure the text is left unchanged and is still returned.
            Logger.LogError(string.Format("Error setting BitmaskString. Could not parse {0} to hex.\nIndex {1}\nBitmaskString {2}", hexStr, index, text.ToString()));
        }

        return text.ToString();
    }

    public bool IsSet(int index)
    {
        CheckIndexAndResize(index);

        int bitmaskIndex = index / 4;
        string hexStr = text.ToString().Substring(bitmaskIndex, 1);

        int val = -1;
        if (int.TryParse(hexStr, System.Globalization.NumberStyles.HexNumber, null, out val))
        {
            int o = 1 << index % 4;
            return (val & o) != 0;
        }

        Logger.LogError(string.Format("Error checking BitmaskString. Could not parse {0} to hex.\nIndex {1}\nBitmaskString {2}", hexStr, index, text.ToString()));
        return false;
    }

    void CheckIndexAndResize(int index)
    {
        if (index >= MaxLength)
        {
            string before = text.ToString();
            ChangeLength(index + 1);
            Logger.LogWarning(string.Format("BitmaskString did not contain index {0}. Length extended.\n Prev: {1}\n New: {2}", index, before, text.ToString()));
        }
    }
}
