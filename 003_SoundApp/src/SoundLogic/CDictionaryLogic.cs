using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.VisualBasic.FileIO;


namespace SoundApp.SoundLogic
{
    /// <summary>
    /// Keeps dictionary entries in memory. The file changes only when WriteDictionaryFile is
    /// called.
    /// </summary>
    class CDictionaryLogic
    {
        public List<CDictionaryElement> WordList;
        public string ErrorMessage;

        public CDictionaryLogic()
        {
            WordList = new List<CDictionaryElement>();
            ErrorMessage = "";
        }

        /// <summary>
        /// 辞書ファイルに単語と同じ単語が存在するか判定し、存在したらTrueを返す
        /// </summary>
        /// <param name="word">
        /// 検索する単語を指定し、辞書ファイルに同じ文字が存在すればTrueを返し
        /// 存在しなければFalseを返します。
        /// </param>
        /// <returns>単語が存在すればTrue,存在しなければFalseを返します</returns>
        public bool ExsitSameWord(string word)
        {
            // The comparison is ordinal and case-sensitive. An entry whose Word is null makes this
            // throw.
            return WordList.Any(x => x.Word.Equals(word));
        }

        /// <summary>
        /// 単語を辞書ファイルに登録します
        /// </summary>
        /// <param name="word">登録する単語（単語はあらかじめ重複がないことの確認が必要です）</param>
        /// <param name="pronun">単語の読み</param>
        /// <param name="part">単語の品詞</param>
        public void AddWord(string word,string pronun, string part)
        {
            // No duplicate check is made here, so callers must test with ExsitSameWord first.
            WordList.Add(new CDictionaryElement(word, pronun, part));
            return;
        }

        /// <summary>
        /// 辞書ファイルに登録されている単語情報を更新します
        /// </summary>
        /// <param name="index">WordListの行数を指定します</param>
        /// <param name="word">更新後の単語を指定します</param>
        /// <param name="pronun">更新後の単語読みを指定します</param>
        /// <param name="part">更新後の単語品詞を指定します</param>
        public void UpdateWord(int index, string word, string pronun, string part)
        {
            // The index is not checked, and a value out of range throws
            // ArgumentOutOfRangeException.
            WordList[index].Word = word;
            WordList[index].Pronunciation = pronun;
            WordList[index].Part = part;
            return ;
        }

        /// <summary>
        /// テキストファイルに登録されている単語情報を更新します
        /// </summary>
        /// <param name="word">更新対象の単語を指定します</param>
        /// <param name="pronun">更新後の単語の読みを指定します</param>
        /// <param name="part">更新後の単語の品詞を指定します</param>
        /// <returns>
        /// 更新が成功した場合はその行数を返します。
        /// 更新対象の単語が登録されていない場合、-1を返します。
        /// </returns>
        /// <remarks>単語は必ずユニークなので、この方法で更新した場合は単語で更新するよりはやや遅くなりますが
        /// 問題はありません。
        /// </remarks>
        public int UpdateWord(string word, string pronun, string part)
        {
            // Only the first entry with a matching word is changed, and its position is returned.
            for (int i = 0; i < WordList.Count; i++)
            {
                if (WordList[i].Word.Equals(word))
                {
                    WordList[i].Pronunciation = pronun;
                    WordList[i].Part = part;
                    return i;
                }
            }


            return -1;
        }


        /// <summary>
        /// 辞書テキストから指定した単語を削除します
        /// </summary>
        /// <param name="index">テキストファイル上の削除する行数が指定できます</param>
        /// <returns>削除成功ならTrue ,失敗ならFalse</returns>
        public bool DeleteWord(int index)
        {
            // Only the upper bound is checked. A negative index reaches RemoveAt and throws.
            if (index < WordList.Count)
            {
                WordList.RemoveAt(index);
                return true;
            }
            return false;
        }


        /// <summary>
        /// 辞書ファイルから指定した単語を削除します
        /// </summary>
        /// <param name="word">単語を指定します</param>
        /// <returns>削除成功ならTrue ,失敗ならFlase</returns>
        public bool DeleteWord(string word)
        {
            // When no word matches, FirstOrDefault gives null, nothing is removed, and the result
            // is false.
            return WordList.Remove(WordList.Where(x => x.Word == word).FirstOrDefault());
        }


        /// <summary>
        /// 辞書ファイルを指定して読み込んで一時保存します
        /// </summary>
        /// <param name="file">辞書ファイル名を指定する</param>
        public bool ReadDictionaryFile(string file)
        {
            //ファイルが存在しない場合は何もしない
            if (!File.Exists(file))
            {
                // A missing file counts as success and leaves WordList as it was.
                return true;
            }

            //TextFieldParserのインスタンスを作成する
            //パラメータ：読み込むファイル,文字コード
            TextFieldParser tfp = new TextFieldParser(file, Encoding.GetEncoding("Shift_JIS"));

            // The list is emptied before parsing. If a read fails partway, only the rows read so
            // far remain.
            WordList.Clear();

            using (tfp)
            {
                //フィールドが区切り文字で区切られているとする
                tfp.TextFieldType = FieldType.Delimited;

                //フィールドが,で区切られているとする
                tfp.SetDelimiters(",");

                //データの終わりまで繰り返す
                while (tfp.EndOfData == false)
                {
                    // Each line becomes one entry. TextFieldParser splits on commas and removes
                    // enclosing quotes, which matches the quoted form WriteDictionaryFile
                    // produces.
                    CDictionaryElement dict = new CDictionaryElement(tfp.ReadFields());
                    WordList.Add(dict);
                }

            }
            return true;
        }

        /// <summary>
        /// WordListの要素を辞書ファイルに書き込みます
        /// </summary>
        /// <param name="file">書き込む辞書ファイルを指定します</param>
        /// <returns>書き込みの可否(成功：true 失敗：false)</returns>
        public bool WriteDictionaryFile(string file)
        {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            // The file is overwritten in Shift_JIS, the same encoding ReadDictionaryFile uses,
            // with one quoted word, reading and part per line. A quote inside a field is doubled,
            // which TextFieldParser reads back as one quote.
            StreamWriter sw = new StreamWriter(file, false, enc);

            using (sw)
            {
                foreach (CDictionaryElement dict in WordList)
                {
                    sw.Write("\"" + dict.Word.Replace("\"", "\"\"") + "\",");
                    sw.Write("\"" + dict.Pronunciation.Replace("\"", "\"\"") + "\",");
                    sw.Write("\"" + dict.Part.Replace("\"", "\"\"") + "\"");

                    sw.Write("\r\n");
                }
            }

            return true;
        }
    }
}
