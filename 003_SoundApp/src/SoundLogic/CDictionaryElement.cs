/*
 * Holds one user-dictionary entry as three strings: a word, its pronunciation and its part of
 * speech. The entry is filled either from separate values or from a three-item array, with
 * positions given by the nested DicItem enum.
 */
namespace SoundApp.SoundLogic
{
    class CDictionaryElement
    {
        public string Word;
        public string Pronunciation;
        public string Part;

        public CDictionaryElement(string word, string pronun, string part)
        {
            Word = word;
            Pronunciation = pronun;
            Part = part;
        }

        /// <summary>
        /// Builds an entry only from an array of exactly three items. Any other length leaves all
        /// three fields as empty strings rather than throwing, so a malformed row becomes a blank
        /// entry.
        /// </summary>
        public CDictionaryElement(string[] word)
        {
            if (word.Length == 3)
            {
                // The array positions come from DicItem, so column order is word, pronunciation,
                // part.
                Word = word[(int)DicItem.WORD];
                Pronunciation = word[(int)DicItem.PRONUNCIATION];
                Part = word[(int)DicItem.PART];
            }
            else
            {
                Word = "";
                Pronunciation = "";
                Part = "";
            }
        }

        //! ユーザー辞書項目
        public enum DicItem
        {
            WORD = 0,           //! 語句
            PRONUNCIATION = 1,  //! 読み
            PART = 2,           //! 品詞
        }

    }
}
