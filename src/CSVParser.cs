/*
 * Splits CSV text into rows of fields. Each line is scanned one character at a time: double quotes
 * toggle a quoted state in which commas stay inside the field, and runs of quotes become literal
 * quote characters. Lines are split on '\n' only, so a quoted field cannot span lines. Rows whose
 * first field is empty are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSVParser
{
    public static List<List<string>> Parse(TextAsset asset)
    {
        return Parse(asset.text);
    }

    public static List<List<string>> Parse(string csvText)
    {
        List<List<string>> entries = new List<List<string>>();
        string[] lines = csvText.Split('\n');

        foreach (string lineStr in lines)
        {
            string line = lineStr.Replace("\r", string.Empty); // remove any (Windows) carriage returns so as to not mess up the parsing

            List<string> result = new List<string>();

            string entry = string.Empty;
            bool inString = false;

            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    // Handles a whole run of quotes at once: an odd run toggles the quoted state,
                    // and the even remainder adds half as many literal quotes. For example, "a""b"
                    // parses to a"b: the first quote opens, the pair adds one quote and the last
                    // quote closes.
                    int numQuotes = 1;
                    for (int j = i + 1; j < line.Length && line[j] == '"'; j++)
                    {
                        numQuotes++;
                    }
                    i += numQuotes - 1;

                    if (numQuotes % 2 != 0)
                    {
                        inString = !inString;
                        numQuotes--;
                    }

                    if (numQuotes % 2 == 0)
                    {
                        for (int j = 0; j < numQuotes; j++)
                        {
                            if (j % 2 == 0)
                            {
                                entry += '"';
                            }
                        }
                    }
                }
                else if (line[i] == ',')
                {
                    if (!inString)
                    {
                        result.Add(entry);
                        entry = string.Empty;
                    }
                    else
                    {
                        entry += line[i];
                    }
                }
                else
                {
                    entry += line[i];
                }
            }

            // A trailing empty field is not kept, so "a,b," gives two fields. An empty line gives
            // an empty row, which passes the check below and is added.
            if (entry != string.Empty)
            {
                result.Add(entry);
            }

            // don't add lines whose first entry is empty (for configs)
            if (result.Count > 0 && string.IsNullOrEmpty(result[0]))
            {
                continue;
            }

            entries.Add(result);
        }

        return entries;
    }
}
