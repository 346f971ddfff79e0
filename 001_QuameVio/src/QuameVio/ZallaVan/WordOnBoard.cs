using UnityEngine;

namespace QuameVio.ZallaVan
{
    /// <summary>
    /// A single word of the answer. pos and isEol are not set by this constructor.
    /// </summary>
    public class WordOnBoard
    {
        // Position of first character
        public int pos;
        public string word;
        public bool isEol; // end of line

        public WordOnBoard(string txt)
        {
            this.word = txt;
        }
    } 
}
