//
// fgCSVReader.cs - a CSV Reader util class
//

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Splits CSV text into records of field strings and hands each record to a callback in order.
/// </summary>
public class fgCSVReader
{
    /// <summary>
    /// line_index counts records, not physical lines, so a quoted value spanning several lines
    /// still gets a single index.
    /// </summary>
    public delegate void ReadLineDelegate(int line_index, List<string> line);

    public static void LoadFromFile(string file_name, ReadLineDelegate line_reader)
    {
        fgCSVReader.LoadFromString(System.IO.File.ReadAllText(file_name), line_reader);
    }

    public static void LoadFromString(string file_contents, ReadLineDelegate line_reader)
    {
        // Trimming drops leading and trailing whitespace, including a final newline. The appended
        // '\n' makes sure the last record is flushed through the newline case.
        file_contents = file_contents.Trim() + '\n';
        int x = file_contents.Length;
        int i = 0;
        List<string> line = new List<string>();
        int line_count = 0;
        StringBuilder value = new StringBuilder(string.Empty);

        bool double_quote = false;
        while (i < x)
        {
            char sign = file_contents[i++];
            switch (sign)
            {
                case '"':
                    {
                        // A quote toggles quoted mode; inside it, a doubled quote yields one
                        // literal quote. For example, a,"b,c","""" gives the three fields a, b,c
                        // and a single quote character.
                        if (!double_quote)
                            double_quote = true;
                        else
                        {
                            // end of file, end if line, this line is done
                            if (i == x)
                            {
                                double_quote = false;
                                goto case '\n';
                            }
                            // double "" means literal "
                            else if (file_contents[i] == '"')
                            {
                                value.Append("\"");
                                ++i;
                            }
                            // done reading quoted region
                            else
                                double_quote = false;
                        }
                        break;
                    }
                // Carriage returns are dropped everywhere, so CRLF text parses like LF text, and a
                // \r inside a quoted value is lost as well.
                case '\r':
                    break;
                case ',':
                case '\n':
                    // new-line inside of quoted regions:
                    // append so we can still ready the csv file
                    if (double_quote)
                        value.Append(sign);
                    else
                    {
						 // A blank line still adds the empty current value, so it arrives as a
						 // record holding one empty string.
						 line.Add(value.ToString());
						 value.Length = 0;

                         // if we're done with this line, read it on the callback
                         if (sign == '\n' || i == x)
                         {
                             // The same list instance is passed for every record and cleared right
                             // after the callback returns, so a callback that keeps values must
                             // copy them.
                             line_reader(line_count++, line);
                             line.Clear();
                         }
                    }
                    break;
                default:
                    value.Append(sign);
                    break;
            }
        }
    }
}
