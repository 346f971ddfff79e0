/*
 * Value types describing letter bubbles. RandomLetterInfo pairs a bubble id with a correctness
 * flag and a letter string, and converts letters A to Z, in either case, to and from their
 * uppercase ASCII codes 65 to 90. RandomLetterData wraps a list of RandomLetterInfo, and its
 * factory and clone copy that list. Both are structs, so plain assignment copies their fields, but
 * a plainly assigned RandomLetterData still shares its list.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{

    [Serializable]
    public struct RandomLetterInfo
    {
        public int LetterBubbleId;
        public bool IsCorrectLetter;
        public string LetterValueString;

        /// <summary>
        /// Sets the three fields without checking them, so letterBubbleId need not match
        /// letterValueString.
        /// </summary>
        public static RandomLetterInfo GetInstance(int letterBubbleId, bool isCorrectLetter, string letterValueString)
        {
            RandomLetterInfo rli = new RandomLetterInfo();

            rli.LetterBubbleId = letterBubbleId;
            rli.IsCorrectLetter = isCorrectLetter;
            rli.LetterValueString = letterValueString;

            return rli;
        }

        /// <summary>
        /// Every field is a value or an immutable string, so the result equals a plain copy of the
        /// struct.
        /// </summary>
        public static RandomLetterInfo GetClone(RandomLetterInfo myClone)
        {
            return RandomLetterInfo.GetInstance(myClone.LetterBubbleId, myClone.IsCorrectLetter, myClone.LetterValueString);
        }

        /// <summary>
        /// Case-insensitive for single letters only; for example, "c" and "C" both give 67.
        /// </summary>
        public static int GetLetterBubbleIdFromString(string activeLetter)
        {
            int activeLetterIndex = 65; // Capital 'A' = 65
            switch (activeLetter)
            {
                case "A":
                case "a":
                    activeLetterIndex = 65;
                    break;
                case "B":
                case "b":
                    activeLetterIndex = 66;
                    break;
                case "C":
                case "c":
                    activeLetterIndex = 67;
                    break;
                case "D":
                case "d":
                    activeLetterIndex = 68;
                    break;
                case "E":
                case "e":
                    activeLetterIndex = 69;
                    break;
                case "F":
                case "f":
                    activeLetterIndex = 70;
                    break;
                case "G":
                case "g":
                    activeLetterIndex = 71;
                    break;
                case "H":
                case "h":
                    activeLetterIndex = 72;
                    break;
                case "I":
                case "i":
                    activeLetterIndex = 73;
                    break;
                case "J":
                case "j":
                    activeLetterIndex = 74;
                    break;
                case "K":
                case "k":
                    activeLetterIndex = 75;
                    break;
                case "L":
                case "l":
                    activeLetterIndex = 76;
                    break;
                case "M":
                case "m":
                    activeLetterIndex = 77;
                    break;
                case "N":
                case "n":
                    activeLetterIndex = 78;
                    break;
                case "O":
                case "o":
                    activeLetterIndex = 79;
                    break;
                case "P":
                case "p":
                    activeLetterIndex = 80;
                    break;
                case "Q":
                case "q":
                    activeLetterIndex = 81;
                    break;
                case "R":
                case "r":
                    activeLetterIndex = 82;
                    break;
                case "S":
                case "s":
                    activeLetterIndex = 83;
                    break;
                case "T":
                case "t":
                    activeLetterIndex = 84;
                    break;
                case "U":
                case "u":
                    activeLetterIndex = 85;
                    break;
                case "V":
                case "v":
                    activeLetterIndex = 86;
                    break;
                case "W":
                case "w":
                    activeLetterIndex = 87;
                    break;
                case "X":
                case "x":
                    activeLetterIndex = 88;
                    break;
                case "Y":
                case "y":
                    activeLetterIndex = 89;
                    break;
                case "Z":
                case "z":
                    activeLetterIndex = 90;
                    break;
                default:
                    // Any other input, including null, multi-letter or non-Latin strings, logs an
                    // error and keeps the starting 65, which reads back as "A".
                    UnityEngine.Debug.LogError("Invalid Letter - " + activeLetter);
                    break;

            }

            return activeLetterIndex;
        }

        /// <summary>
        /// Inverse of GetLetterBubbleIdFromString but always uppercase, so "c" becomes 67 and then
        /// "C", losing the original case.
        /// </summary>
        public static string GetStringFromLetterBubbleId(int letterIndex)
        {
            string activeLetter = "A";
            switch (letterIndex)
            {
                case 65:
                    activeLetter = "A";
                    break;
                case 66:
                    activeLetter = "B";
                    break;
                case 67:
                    activeLetter = "C";
                    break;
                case 68:
                    activeLetter = "D";
                    break;
                case 69:
                    activeLetter = "E";
                    break;
                case 70:
                    activeLetter = "F";
                    break;
                case 71:
                    activeLetter = "G";
                    break;
                case 72:
                    activeLetter = "H";
                    break;
                case 73:
                    activeLetter = "I";
                    break;
                case 74:
                    activeLetter = "J";
                    break;
                case 75:
                    activeLetter = "K";
                    break;
                case 76:
                    activeLetter = "L";
                    break;
                case 77:
                    activeLetter = "M";
                    break;
                case 78:
                    activeLetter = "N";
                    break;
                case 79:
                    activeLetter = "O";
                    break;
                case 80:
                    activeLetter = "P";
                    break;
                case 81:
                    activeLetter = "Q";
                    break;
                case 82:
                    activeLetter = "R";
                    break;
                case 83:
                    activeLetter = "S";
                    break;
                case 84:
                    activeLetter = "T";
                    break;
                case 85:
                    activeLetter = "U";
                    break;
                case 86:
                    activeLetter = "V";
                    break;
                case 87:
                    activeLetter = "W";
                    break;
                case 88:
                    activeLetter = "X";
                    break;
                case 89:
                    activeLetter = "Y";
                    break;
                case 90:
                    activeLetter = "Z";
                    break;
                default:
                    // Any value outside 65 to 90, such as 97 for lowercase a, logs an error and
                    // returns "A".
                    UnityEngine.Debug.LogError("Invalid Letter Index - " + letterIndex);
                    break;

            }

            return activeLetter; 
            }

    #region overrides

        public override string ToString()
        {
            // Formats all three fields, for example "[RandomLetterInfo] = LetterBubbleId=67,
            // IsCorrectLetter=True, LetterValueString=C".
            return string.Format("[RandomLetterInfo] = LetterBubbleId={0}, IsCorrectLetter={1}, LetterValueString={2}", LetterBubbleId, IsCorrectLetter, LetterValueString);
        }


        #endregion overrides
    }


    [Serializable]
    public struct RandomLetterData
    {
        /// <summary>
        /// Null in a default-constructed value; GetInstance and GetClone need it non-null.
        /// </summary>
        public List<RandomLetterInfo> LetterList;

        public static RandomLetterData GetInstance(List<RandomLetterInfo> letterList)
        {
            RandomLetterData rld = new RandomLetterData();

            // Copies the elements into a new list. They are structs with string fields, so the
            // result shares nothing mutable with letterList. A null letterList throws.
            List<RandomLetterInfo> newLetterList = new List<RandomLetterInfo>(letterList.ToArray());

            rld.LetterList = newLetterList;

            return rld;
        }

        public static RandomLetterData GetClone(RandomLetterData myClone)
        {
            // Same as calling GetInstance with the source's list, so a default value with a null
            // LetterList throws.
            return RandomLetterData.GetInstance(myClone.LetterList);
        }

        /// <summary>
        /// Plain static fields, not const or readonly, so any code can change these limits at run
        /// time and every user sees the new value.
        /// </summary>
        public static int MAX_RANDOM_LETTERS_TYPES = 15;
        public static int MAX_LETTERS = 6;
    }
}
